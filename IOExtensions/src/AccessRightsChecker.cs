using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace IOExtensions {
    /// <summary>
    /// Check ItemAccessRights if permission flags present
    /// </summary>
    public static class AccessRightsChecker {
        /// <summary>
        /// Check item access rights
        /// </summary>
        /// <param name="itemPath">Full path of item (may be folder or file, but must exist)</param>
        /// <param name="accessRight"><see cref="FileSystemRights"/></param>
        /// <returns>True if the item has the permission given in parameters. False if not or error occured.</returns>
        public static bool ItemHasPermission(string itemPath, FileSystemRights accessRight) {
            if(string.IsNullOrEmpty(itemPath)) {
                return false;
            }
            // A null result means the path is neither a folder nor a file, which answers no
            // without reading any rules.
            var dirOrFile = Helpers.IsDirFile(itemPath);
            if(dirOrFile == null) {
                return false;
            }
            try {
                AuthorizationRuleCollection collection;
                switch(dirOrFile) {
                    case true: {
                            // Inherited rules are included, and identities come back as SIDs so
                            // they compare with the user's SID string.
                            collection = Directory.GetAccessControl(itemPath).GetAccessRules(true, true, typeof(SecurityIdentifier));
                            break;
                        }
                    default: {
                            collection = File.GetAccessControl(itemPath).GetAccessRules(true, true, typeof(SecurityIdentifier));
                            break;
                        }
                }
                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
                string currentUserSid = currentUser.User.Value;
                // The first matching rule decides, so the result follows the order the rules are
                // returned in. A deny rule read later never overrides an allow rule read earlier.
                foreach(FileSystemAccessRule access in collection) {
                    if(access.IdentityReference.ToString() == currentUserSid || (currentUser?.Groups.Contains(access.IdentityReference) == true)) {
                        // Every requested flag must appear in one rule; flags spread over several
                        // rules never match. Example: asking for Read|Write passes a rule granting
                        // FullControl but not one granting only Read.
                        if((accessRight & access.FileSystemRights) == accessRight) {
                            if(access.AccessControlType == AccessControlType.Deny) {
                                return false;
                            }
                            else if(access.AccessControlType == AccessControlType.Allow) {
                                return true;
                            }
                        }
                    }
                }
            }
            catch { }
            return false;
        }
    }
}
