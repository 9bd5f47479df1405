/*
 * Decides whether the current Windows user holds a requested set of file-system rights on a file
 * or directory by reading its access control list. Both public methods read the explicit and
 * inherited rules, keyed by security identifier, and pass them to one shared evaluator. The user's
 * identity and group membership are captured once, at construction.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;


internal class FileAccessChecker
{
    private WindowsIdentity identity;
    private WindowsPrincipal principal;

    public FileAccessChecker()
    {
        this.identity = WindowsIdentity.GetCurrent();
        this.principal = new WindowsPrincipal(this.identity);
    }

    public bool HasDirectoryAccess(DirectoryInfo directoryInfo, FileSystemRights fileSystemRight)
    {
        var acl = directoryInfo.GetAccessControl();
        // The two true arguments include both explicit and inherited rules. Asking for
        // SecurityIdentifier makes every IdentityReference a SID, which the cast in the group
        // check relies on.
        var rules = acl.GetAccessRules(true, true, typeof(SecurityIdentifier));

        return this.CheckFilePermission(fileSystemRight, rules);
    }
    public bool HasFileAccess(FileInfo fileInfo, FileSystemRights fileSystemRight)
    {
        var acl = fileInfo.GetAccessControl();
        var rules = acl.GetAccessRules(true, true, typeof(SecurityIdentifier));

        return this.CheckFilePermission(fileSystemRight, rules);
    }

    /// <summary>
    /// A rule counts only if it names the user or one of the user's groups and covers every
    /// requested bit. An explicit deny returns false at once, whatever was seen before. An explicit
    /// allow beats an inherited deny. An inherited allow counts only if no inherited deny matched.
    /// Example: an inherited allow for Read plus an inherited deny for Read gives false, and adding
    /// an explicit allow for Read gives true.
    /// </summary>
    private bool CheckFilePermission(FileSystemRights fileSystemRight, AuthorizationRuleCollection rules)
    {
        bool allowFlag = false;
        bool inheritedAllowFlag = false;
        bool inheritedDenyFlag = false;
        for (var i = 0; i < rules.Count; i++)
        {
            var rule = (FileSystemAccessRule)rules[i];
            if (this.identity.User.Equals(rule.IdentityReference) ||
                    this.principal.IsInRole((SecurityIdentifier)rule.IdentityReference))
            {
                if (rule.AccessControlType.Equals(AccessControlType.Deny))
                {
                    // A rule covering only part of the request is ignored. For a request of
                    // Read|Write, a deny of Write alone masks to Write, which is not Read|Write,
                    // so it is skipped.
                    if ((rule.FileSystemRights & fileSystemRight) == fileSystemRight)
                    {
                        if (rule.IsInherited)
                        {
                            inheritedDenyFlag = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else if (rule.AccessControlType.Equals(AccessControlType.Allow))
                {
                    if ((rule.FileSystemRights & fileSystemRight) == fileSystemRight)
                    {
                        if (rule.IsInherited)
                        {
                            inheritedAllowFlag = true;
                        }
                        else
                        {
                            allowFlag = true;
                        }
                    }
                }
            }
        }
        if (allowFlag)
        {
            return true;
        }
        if (inheritedAllowFlag && !inheritedDenyFlag)
        {
            return true;
        }

        return false;
    }
}
