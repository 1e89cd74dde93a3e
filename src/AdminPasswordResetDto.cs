/*
 * Pairs a user id with its replacement password; nothing here validates either.
 */
using System;

namespace BralaNex
{
    public class AdminPasswordResetDto
    {
        public Guid UserId { get; set; }
        public string NewPassword { get; set; }
    }
}
