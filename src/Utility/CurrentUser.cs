/*
 * Keeps the signed-in user's identity and role flags and round-trips them as a JSON string in the
 * application's user settings. Saving serializes the whole object into
 * Properties.Settings.Default.UserInfoJson and then persists the settings; loading reads that
 * string back and copies each value into the properties through dynamic access on the parsed JSON.
 * Blank input and exceptions during loading both reset every field to the same logged-out defaults
 * that ClearUserInfo sets. The save, load and clear methods log exceptions rather than throwing
 * them, so callers get no failure signal.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using NLog;

namespace BralaNex.Utility
{
  /// <summary>
  /// Represents the current logged-in user.
  /// </summary>
  [Serializable]
  [JsonObject]
  public class CurrentUser
  {
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private Guid _userId;
    private string _userName;
    private string _userEmail;
    private bool _isAdmin;
    private bool _isManager;
    private bool _isVentOfficer;
    private bool _isShiftSupervisor;
    private bool _isViewer;
    private bool _loggedIn;

    [JsonProperty]
    public Guid UserId
    {
      get => _userId;
      set => _userId = value;
    }

    [JsonProperty]
    public string UserName
    {
      get => _userName;
      set => _userName = value;
    }

    [JsonProperty]
    public string UserEmail
    {
      get => _userEmail;
      set => _userEmail = value;
    }

    [JsonProperty]
    public bool IsAdmin
    {
      get => _isAdmin;
      set => _isAdmin = value;
    }

    [JsonProperty]
    public bool IsManager
    {
      get => _isManager;
      set => _isManager = value;
    }

    [JsonProperty]
    public bool IsVentOfficer
    {
      get => _isVentOfficer;
      set => _isVentOfficer = value;
    }

    [JsonProperty]
    public bool IsShiftSupervisor
    {
      get => _isShiftSupervisor;
      set => _isShiftSupervisor = value;
    }

    [JsonProperty]
    public bool IsViewer
    {
      get => _isViewer;
      set => _isViewer = value;
    }

    [JsonProperty]
    public bool LoggedIn
    {
      get => _loggedIn;
      set => _loggedIn = value;
    }

    /// <summary>
    /// Saves user information to application settings.
    /// </summary>
    public void SaveUserInfoToUserSettings()
    {
      // Whatever CreateUserInfoJson returns is stored before Save, including null when
      // serialization fails, so a later load of that value falls into the blank-input branch and
      // yields a logged-out user.
      try
      {
        var ownSettings = Properties.Settings.Default;
        ownSettings.UserInfoJson = CreateUserInfoJson();
        ownSettings.Save();
      }
      catch (Exception e)
      {
        _logger.Error(e, "Error saving user info to user settings");
      }
    }

    /// <summary>
    /// Loads user information from application settings.
    /// </summary>
    public void LoadUserInfoFromUserSettings()
    {
      // Any parse problem is already handled inside SetUserInfoFromJson, so this catch mainly
      // covers failures in reading the settings object itself.
      try
      {
        var ownSettings = Properties.Settings.Default;
        var userInfoJson = ownSettings.UserInfoJson;
        SetUserInfoFromJson(userInfoJson);
      }
      catch (Exception e)
      {
        _logger.Error(e, "Error loading user info from user settings");
      }
    }

    /// <summary>
    /// Clears all user information and resets the object to a logged-out state.
    /// </summary>
    public void ClearUserInfo()
    {
      // Only the in-memory fields change here; the stored JSON keeps the old user until
      // SaveUserInfoToUserSettings is called again.
      try
      {
        UserId = Guid.Empty;
        UserName = null;
        UserEmail = null;
        IsAdmin = false;
        IsManager = false;
        IsVentOfficer = false;
        IsShiftSupervisor = false;
        IsViewer = false;
        LoggedIn = false;
      }
      catch (Exception e)
      {
        _logger.Error(e, "Error clearing user info");
      }
    }

    /// <summary>
    /// Creates a JSON representation of the current user information.
    /// </summary>
    /// <returns>JSON string containing user information.</returns>
    private string CreateUserInfoJson()
    {
      try
      {
        _logger.Info($"CreateUserInfoJson called: UserId={UserId}, Name={UserName ?? "[null]"}, LoggedIn={LoggedIn}, IsViewer={IsViewer}");
        var serializer = new JsonSerializer();
        var builder = new StringBuilder();
        using (var writer = new StringWriter(builder))
        using (var jsonWriter = new JsonTextWriter(writer) { Indentation = 0 })
        {
          // Serializes this instance, so every public property ends up in the stored JSON under
          // its own name, which is the key SetUserInfoFromJson reads back.
          serializer.Serialize(jsonWriter, this);
          var result = writer.ToString();
          // Logs at most the first 200 characters, so a 350-character result is written as its
          // first 200 characters followed by "...".
          _logger.Info($"JSON saved to settings: {result?.Substring(0, Math.Min(200, result?.Length ?? 0))}...");
          return result;
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "Error creating user info JSON");
        // Returning null instead of throwing lets the caller still save the settings, with null as
        // the stored value.
        return null;
      }
    }

    /// <summary>
    /// Sets user information from a JSON string.
    /// </summary>
    /// <param name="json">JSON string containing user information.</param>
    private void SetUserInfoFromJson(string json)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(json))
        {
          _logger.Warn("SetUserInfoFromJson called with null/empty JSON - returning default empty state");
          // Return default empty state (user is logged out)
          UserId = Guid.Empty;
          UserName = null;
          UserEmail = null;
          IsAdmin = false;
          IsManager = false;
          IsVentOfficer = false;
          IsShiftSupervisor = false;
          IsViewer = false;
          LoggedIn = false;
          return;
        }

        _logger.Info($"SetUserInfoFromJson: Parsing JSON: {json}");
        // Deserializing without a target type gives a generic JSON token rather than a
        // CurrentUser, so each value is copied out by name below.
        var parsed = JsonConvert.DeserializeObject(json);
        if (parsed == null)
        {
          _logger.Warn("Error deserializing user info from JSON - returning default empty state");
          // In this branch the fields are left exactly as they were before the call, unlike the
          // blank-input and exception branches, which reset them.
          return;
        }

        // Each assignment binds at runtime, so a missing key or a value that cannot convert to the
        // property type throws, and execution moves to the catch block below.
        dynamic result = parsed;
        UserId = result.UserId;
        UserName = result.UserName;
        UserEmail = result.UserEmail;
        IsAdmin = result.IsAdmin;
        IsManager = result.IsManager;
        IsVentOfficer = result.IsVentOfficer;
        IsShiftSupervisor = result.IsShiftSupervisor;
        IsViewer = result.IsViewer;
        LoggedIn = result.LoggedIn;
        _logger.Info($"SetUserInfoFromJson: Deserialized - UserId={UserId}, LoggedIn={LoggedIn}, IsViewer={IsViewer}, Name={UserName}");
      }
      catch (Exception ex)
      {
        // Assignments that ran before the failing one have already changed some properties, so
        // every field is reset here to avoid keeping a mix of old and new values.
        _logger.Error(ex, "Error setting user info from JSON - returning default empty state");
        // Ensure we're in a known good state on error
        UserId = Guid.Empty;
        UserName = null;
        UserEmail = null;
        IsAdmin = false;
        IsManager = false;
        IsVentOfficer = false;
        IsShiftSupervisor = false;
        IsViewer = false;
        LoggedIn = false;
      }
    }
  }
}
