/*
 * Two payloads: an email that starts a reset, then the user id, token and new password.
 */
using System;

namespace BralaNex
{
    public class PasswordResetRequestDto
    {
        public string Email { get; set; }
    }

    public class PasswordResetDto
    {
        public Guid UserId { get; set; }
        public string Token { get; set; }
        public string NewPassword { get; set; }
    }
}
