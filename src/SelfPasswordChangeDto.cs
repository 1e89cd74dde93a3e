/*
 * Holds the current password alongside the replacement, with no user identifier.
 */
namespace BralaNex
{
    public class SelfPasswordChangeDto
    {
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
