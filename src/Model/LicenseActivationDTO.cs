/*
 * Serializable holder for a license number with the activation code, company, site and email that
 * go with it.
 */
using System;

namespace BralaNex.Model
{
  [Serializable]
  public class LicenseActivationDTO
  {
    public int LicenseNumber { get; set; }

    public string ActivationCode { get; set; }

    public string ActivationCompany { get; set; }

    public string ActivationSite { get; set; }

    public string ActivationEmail { get; set; }

  }
}
