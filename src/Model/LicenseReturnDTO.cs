/*
 * Serializable record of a license's state that starts out authorised, with read-only helpers that
 * turn the authorisation flag into status and summary text.
 */
using System;
using System.Security.Cryptography;

namespace BralaNex.Model
{
  /// <summary>
  /// This is the data transfer object to keep track of the current license status
  /// </summary>
  [Serializable]
  public class LicenseReturnDTO
  {
    /// <summary>
    /// Starts true, so a fresh instance reads as authorised until a caller sets it false.
    /// </summary>
    public bool IsAuthorised { get; set; } = true;

    public DateTime LicenseDate { get; set; }

    public DateTime ExpiryDate { get; set; }

    public int Number { get; set; }

    public string Company { get; set; }

    public string Site { get; set; }

    public bool IsTraining { get; set; } = false;

    public bool IsUniversity { get; set; } = false;

    public int MaxActiveUsers { get; set; } = 0;


    public noteLicenseTypes LicenseType { get; set; }

    public noteVersionTypes LicenseVersion { get; set; }


    public string StatusMessage { get; set; }

    public string Email { get; set; }

    public override string ToString()
    {
      // The same prefix fills both placeholders: authorised gives "UnStopped Un," and not
      // authorised gives "Stopped ,".
      return string.Format("{0}Stopped {0},", IsAuthorised? "Un":"");
    }

    public string LicenseStatus => IsAuthorised ? "Activated" : "Not activated";


    /// <summary>
    /// When authorised, builds one summary line with ExpiryDate in the current culture's short-date
    /// form. Otherwise it returns StatusMessage as set, which may be null.
    /// </summary>
    public string LicenseInfo => IsAuthorised ? $"Licence {Number}: {Company}, {Site}, until {ExpiryDate:d}" : StatusMessage;



  }
}
