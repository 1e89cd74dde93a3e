using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BralaNex.Utils
{
    /// <summary>
    /// Utilities for file and directory operations across NoteForms applications
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// Ensures a directory exists with proper permissions for both elevated and normal mode access
        /// </summary>
        /// <param name="folderPath">Path to the directory to ensure exists</param>
        public static void EnsureDirectoryWithUserPermissions(string folderPath)
        {
            // Creation is outside the try, so a path that cannot be created throws to the caller;
            // only the permission step below is best effort.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            try
            {
                var directoryInfo = new DirectoryInfo(folderPath);
                var directorySecurity = directoryInfo.GetAccessControl();
                
                // Remove any existing Users group permissions that might conflict
                var usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                // Takes inherited as well as explicit rules; every rule for the built-in Users
                // group is removed before one new rule replaces them.
                var existingRules = directorySecurity.GetAccessRules(true, true, typeof(SecurityIdentifier))
                    .Cast<FileSystemAccessRule>()
                    .Where(r => ((SecurityIdentifier)r.IdentityReference).Equals(usersSid))
                    .ToList();
                
                foreach (var rule in existingRules)
                {
                    directorySecurity.RemoveAccessRule(rule);
                }

                // Add explicit permissions for Users group
                directorySecurity.AddAccessRule(new FileSystemAccessRule(
                    usersSid, 
                    FileSystemRights.ReadAndExecute,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));

                // Add explicit permissions for Authenticated Users
                var authUsersSid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                // Authenticated Users also get Write, inherited by new files and subfolders, while
                // Users keep read and execute only.
                directorySecurity.AddAccessRule(new FileSystemAccessRule(
                    authUsersSid,
                    FileSystemRights.ReadAndExecute | FileSystemRights.Write,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));

                // Apply the updated permissions
                directoryInfo.SetAccessControl(directorySecurity);
            }
            catch (Exception ex)
            {
                // Log but don't fail - continue with default permissions
                System.Diagnostics.Debug.WriteLine($"Warning: Could not set folder permissions: {ex.Message}");
            }
        }
    }
}
