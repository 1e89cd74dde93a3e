using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using BralaNex.Utility;

namespace BralaNex.DataAccess;

/// <summary>
/// JWT-based API client that handles authentication with access and refresh tokens
/// </summary>
public partial class ApiCalls
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    
    private string _accessToken = "";
    private string _refreshToken = "";
    private string _firebaseUid = "";
    /// <summary>
    /// MinValue makes a fresh instance look expired, so the first CheckAccessToken always
    /// refreshes.
    /// </summary>
    private DateTime _accessTokenExpires = DateTime.MinValue;
    /// <summary>
    /// IsLoggedIn reads this value, so login state follows the refresh token's expiry, not the
    /// access token's.
    /// </summary>
    private DateTime _refreshTokenExpires = DateTime.MinValue;
    
    private readonly CurrentUser _currentUser;
    private readonly SemaphoreSlim _refreshLock = new(1, 1);

    public ApiCalls(CurrentUser user)
    {
        _currentUser = user;
    }

    /// <summary>
    /// Sets the base URL for API requests
    /// </summary>
    /// <param name="baseUrl">The base URL to set, Should include the protocol (e.g. http:// https://) (e.g. https://api.example.com)</param>
    public void SetUrl(string baseUrl)
    {
        AppConfig.ApiURL = baseUrl?.Trim().TrimEnd('/');
    }

    public void InitializeTokens()
    {
        string email = MyLocalDb.GetApiEmail();
        if (string.IsNullOrWhiteSpace(email))
        {
            _logger.Warn("InitializeTokens called but no ApiEmail saved — cannot restore session.");
            return;
        }

        string encryptedRefresh = MyLocalDb.GetApiRefreshToken();
        if (string.IsNullOrWhiteSpace(encryptedRefresh))
        {
            _logger.Warn("InitializeTokens called but no ApiRefreshToken saved — cannot restore session.");
            return;
        }

        try
        {
            string softwareId = MyLocalDb.GetHddSerialNumber();
            // Must match the key format in PersistRefreshToken. A stored token only decrypts for
            // the same email on the same drive serial.
            string key = $"{email}|{softwareId}";

            _refreshToken = DecryptToken(encryptedRefresh, key);
            _logger.Info("Refresh token decrypted successfully. Length: " + _refreshToken.Length);

            // Blocks until the refresh finishes. On failure RefreshTokenAsync has already cleared
            // every token, so nothing more is undone here.
            if (!RefreshTokenAsync().Result)
            {
                _logger.Error("Token refresh failed during InitializeTokens.");
            }
        }
        catch (Exception ex)
        {
            _logger.Error("InitializeTokens failed: " + ex.Message);
            // Drops a refresh token that was decrypted but could not be used, so IsLoggedIn
            // reports false.
            ClearTokens();
        }
    }

    /// <summary>
    /// Clears all tokens and login state
    /// </summary>
    public void ClearTokens()
    {
        _accessToken = "";
        _refreshToken = "";
        _firebaseUid = "";
        _accessTokenExpires = DateTime.MinValue;
        _refreshTokenExpires = DateTime.MinValue;
    }

    /// <summary>
    /// Checks if currently logged in with valid tokens
    /// </summary>
    /// <returns>True if logged in with valid refresh token</returns>
    public bool IsLoggedIn()
    {
        // Check if refresh token is still valid
        return !string.IsNullOrEmpty(_refreshToken) && 
               string.IsNullOrWhiteSpace(_refreshToken) == false &&
               _refreshTokenExpires > DateTime.UtcNow;
    }

    /// <summary>
    /// Creates the HTTP client used for API requests
    /// </summary>
    private HttpClient CreateHttpClient()
    {
        // A new client on every call. Each caller disposes it through its using declaration.
        return new HttpClient();
    }

	/// <summary>
	/// Login with username and password to get JWT tokens, and fetch user info
	/// </summary>
	/// <param name="email">Username or email</param>
	/// <param name="password">User password</param>
	/// <param name="user">CurrentUser object to populate with user info</param>
	/// <returns>True if login successful</returns>
	public async Task<bool> LoginAsync(string email, string password, CurrentUser user)
    {
        try
        {
            var loginData = new
            {
                email = email,
                password = password
            };

            using HttpClient httpClient = CreateHttpClient();
            var requestContent = new StringContent(JsonConvert.SerializeObject(loginData), Encoding.UTF8, "application/json");
            // Sends anonymously, with no bearer or software ID header. The credentials go only in
            // the JSON body.
            var response = await httpClient.PostAsync($"{MyLocalDb.GetApiBaseLink()}/api/v1/auth-login", requestContent).ConfigureAwait(false);
            
            if (response.IsSuccessStatusCode)
            {
                string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                dynamic result = JsonConvert.DeserializeObject(json);
                _accessToken = result?.access_token?.ToString() ?? "";
                _refreshToken = result?.refresh_token?.ToString() ?? "";
                // ReadJwtToken throws on an empty or malformed token. A response without both
                // tokens therefore ends in the catch below and returns false.
                _accessTokenExpires = GetTokenExpiry(result?.access_token?.ToString() ?? "");
                _refreshTokenExpires = GetTokenExpiry(result?.refresh_token?.ToString() ?? "");
                // The user's details and the session are kept, so the next start signs in again.
                FillUser(user ?? _currentUser, Newtonsoft.Json.Linq.JObject.Parse(json)["user"]);
                MyLocalDb.SaveApiEmail(email);
                PersistRefreshToken();
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            _logger.Error("Login failed: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Attempt to refresh access token using the stored refresh token
    /// </summary>
    /// <returns>True if refresh successful</returns>
    public async Task<bool> RefreshTokenAsync()
    {
        // Only one refresh runs at a time. A caller that waits here still posts whatever
        // _refreshToken holds once the earlier refresh finishes, and that may already be the
        // rotated token.
        await _refreshLock.WaitAsync();
        try
        {
            using HttpClient httpClient = CreateHttpClient();
            // Add Authorization header with refresh token
            httpClient.DefaultRequestHeaders.Add(
                "Authorization",
                $"Bearer {_refreshToken}"
            );

            // The refresh token is the bearer credential here, and the post has no body.
            var response = await httpClient.PostAsync($"{MyLocalDb.GetApiBaseLink()}/api/v1/user/refresh-token", null).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                dynamic result = JsonConvert.DeserializeObject(json);
                string newAccessToken = result?.access_token?.ToString() ?? "";
                string newRefreshToken = result?.refresh_token?.ToString() ?? "";

                _accessToken = newAccessToken;
                _refreshToken = newRefreshToken;

                // A token that will not parse throws here, and the catch clears all tokens, even
                // the ones just assigned.
                _accessTokenExpires = GetTokenExpiry(newAccessToken);
                // The server may hand out a new refresh token on every refresh. Whichever token it
                // returns replaces the old one in memory.
                _refreshTokenExpires = GetTokenExpiry(newRefreshToken);
                // The stored copy is replaced as well.
                PersistRefreshToken();

                return true;
            }
            else
            {
                _logger.Error("Token refresh failed with status code: " + response.StatusCode);
                ClearTokens();
                return false;
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Token refresh failed: " + ex.Message);
            ClearTokens();
            return false;
        }
        finally
        {
            // Released in finally so a failed or throwing refresh never leaves later callers
            // blocked.
            _refreshLock.Release();
        }
    }

    /// <summary>
    /// sends a logout request to the server to invalidate the refresh token
    /// </summary>
    /// <returns>true if executed without a http error </returns>
    public async Task<bool> Logout()
    {
        try
        {
            // Goes through SendRequestAsync, so an expired access token is refreshed before the
            // logout call.
            using var response = await SendRequestAsync(HttpMethod.Post, "/api/v1/user/logout").ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                // Stored and in-memory credentials are wiped only on a success status. After a
                // failed logout the session stays usable.
                MyLocalDb.SaveApiRefreshToken("");
                MyLocalDb.SaveApiEmail("");
                ClearTokens();
                _logger.Info("Logged out successfully.");
                return true;
            }
            else
            {
                _logger.Error("Logout request failed with status code: " + response.StatusCode);
                return false;
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Logout request failed: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Checks if the current access token is valid, and attempts to refresh it if expired.
    /// </summary>
    /// <returns>true if the access token is valid or was successfully refreshed</returns>
	public async Task<bool> CheckAccessToken()
	{
        // ValidTo is UTC, so expiry is compared with UtcNow. A token that expires exactly now
        // counts as expired and triggers a refresh.
        if (string.IsNullOrEmpty(_accessToken) || string.IsNullOrWhiteSpace(_accessToken) ||
            _accessTokenExpires <= DateTime.UtcNow)
            return await RefreshTokenAsync().ConfigureAwait(false);
        return true;
	}

	/// <summary>
	/// Sends an HTTP request with the current access token, refreshing it first if expired
	/// </summary>
	/// <param name="method">HTTP method</param>
	/// <param name="endpoint">API endpoint</param>
	/// <param name="content">Request content</param>
	/// <returns>HTTP response message</returns>
	public async Task<HttpResponseMessage> SendRequestAsync(HttpMethod method, string endpoint, HttpContent? content = null)
	{
        // The result is ignored. If the refresh fails, the request still goes out with the cleared
        // (empty) bearer token, and the server's status code reports the failure.
        await CheckAccessToken().ConfigureAwait(false);

        // Log request details
        _logger.Info($"API Request: {method} {endpoint}");

        using HttpClient httpClient = CreateHttpClient();
        // The endpoint is appended as is, so it must start with "/", as in "/api/v1/user/logout".
        HttpRequestMessage request = new HttpRequestMessage(method, $"{MyLocalDb.GetApiBaseLink()}{endpoint}");
        
        // Add Authorization header with access token, software ID, and firebase UID
        request.Headers.Add(
            "Authorization",
            $"Bearer {_accessToken}"
        );
        request.Headers.Add(
            "X-Software-ID",
            MyLocalDb.GetHddSerialNumber()
        );
        // Holds an empty value unless something sets _firebaseUid. ClearTokens resets it as well.
        request.Headers.Add(
            "X-Firebase-UID",
            _firebaseUid
        );
        
        if (content != null)
        {
            request.Content = content;
            _logger.Debug($"Request content type: {content.GetType().Name}");
            if (content is StringContent stringContent)
            {
                _logger.Debug($"String content length: {stringContent.Headers.ContentLength}");
            }
        }

        // The response is not disposed here. The caller owns it and must dispose it.
        var response = await httpClient.SendAsync(request).ConfigureAwait(false);
        _logger.Info($"API Response: {(int)response.StatusCode} {response.StatusCode}");
        
        // Log response content for debugging
        if (response.StatusCode != System.Net.HttpStatusCode.OK)
        {
            try
            {
                // This reads the body only for the log. Callers should not rely on the content
                // stream being unread.
                var errorContent = await response.Content.ReadAsStringAsync();
                _logger.Error($"Error response content ({(int)response.StatusCode}): {errorContent}");
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to read error response content: {ex.Message}");
            }
        }
        
        return response;
	}

    /// <summary>
    /// Anonymous HTTP request without auth headers.
    /// </summary>
    public async Task<HttpResponseMessage> SendAnonRequestAsync(HttpMethod method, string endpoint, HttpContent? content = null)
    {
        using HttpClient httpClient = CreateHttpClient();
        HttpRequestMessage request = new HttpRequestMessage(method, $"{MyLocalDb.GetApiBaseLink()}{endpoint}");
        if (content != null)
            request.Content = content;

        var response = await httpClient.SendAsync(request).ConfigureAwait(false);
        
        _logger.Info($"Anon API Response: {(int)response.StatusCode} {response.StatusCode}");

        if (response.StatusCode != System.Net.HttpStatusCode.OK)
        {
            try
            {
                var errorContent = await response.Content.ReadAsStringAsync();
                _logger.Error($"Anon error response content ({(int)response.StatusCode}): {errorContent}");
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to read anon error response content: {ex.Message}");
            }
        }

        return response;
    }

    // Reads the expiry time (UTC) of a JWT
    private DateTime GetTokenExpiry(string token) => new JwtSecurityTokenHandler().ReadJwtToken(token).ValidTo;

    // Persist refresh token, encrypted with email+softwareId key
    private void PersistRefreshToken()
    {
        try
        {
            string email = MyLocalDb.GetApiEmail();
            // Nothing is stored without an email, because the email is part of the encryption key.
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(_refreshToken))
                return;

            string softwareId = MyLocalDb.GetHddSerialNumber();
            // Same key format as InitializeTokens. A token saved under one email or drive serial
            // cannot be read under another.
            string key = $"{email}|{softwareId}";
            string encrypted = EncryptToken(_refreshToken, key);
            MyLocalDb.SaveApiRefreshToken(encrypted);

            _logger.Info("Refresh token persisted successfully.");
        }
        catch (Exception ex)
        {
            _logger.Error("PersistRefreshToken failed: " + ex.Message);
        }
    }

    // Clear the single persisted refresh token from the database
    private void RemovePersistedRefreshToken()
    {
        try
        {
            // The email is cleared too, so InitializeTokens stops at its first check.
            MyLocalDb.SaveApiRefreshToken("");
            MyLocalDb.SaveApiEmail("");
            _logger.Info("Persisted refresh token cleared.");
        }
        catch (Exception ex)
        {
            _logger.Error("RemovePersistedRefreshToken failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Checks if the API is healthy by querying health_check endpoint. 
    /// </summary>
    /// <returns>true if HTTP status is 200</returns>
	public async Task<bool> CheckAPIHealth()
	{
		using HttpClient httpClient = CreateHttpClient();
		// Network errors are not caught here and reach the caller as exceptions rather than false.
		return (await httpClient.GetAsync($"{MyLocalDb.GetApiBaseLink()}/api/v1/health").ConfigureAwait(false)).StatusCode == System.Net.HttpStatusCode.OK;
	}
}
