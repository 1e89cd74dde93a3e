/*
 * Carries registration names, email and password; IsActive starts true unless the sender sets it
 * false.
 */
using BralaNex.Model;

namespace BralaNex
{
    public class RegisterRequestDto
    {
        public string Firstname { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool IsActive { get; set; } = true;
    }
}
