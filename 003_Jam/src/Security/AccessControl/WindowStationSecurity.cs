/*
 * Defines access-rule, audit-rule and security-descriptor types for window stations. It links them
 * into the ObjectSecurity factory methods the same way DesktopSecurity does for desktops. Every
 * rule built here is non-inherited, with no inheritance or propagation flags.
 */
using System.Security.AccessControl;
using System.Security.Principal;

namespace Jam.Security.AccessControl
{
    public sealed class WindowStationAccessRule : AccessRule
    {
        /// <summary>
        /// The rights enum is cast to int for the base mask. The rule is fixed as non-inherited
        /// with no inheritance or propagation flags.
        /// </summary>
        public WindowStationAccessRule(IdentityReference pIdentityReference, WindowStationAccessRights pAccessRights, AccessControlType pType)
            : base(pIdentityReference, (int) pAccessRights, false, InheritanceFlags.None, PropagationFlags.None, pType)
        {
        }

        /// <summary>
        /// Builds an NTAccount from the domain and account names. Resolving it to a security
        /// identifier is left to the code that uses the rule.
        /// </summary>
        public WindowStationAccessRule(string pDomainName, string pAccountName, WindowStationAccessRights pAccessRights, AccessControlType pType)
            : this(new NTAccount(pDomainName, pAccountName), pAccessRights, pType)
        {
        }

        /// <summary>
        /// Casts the stored int mask back, so any bits set when the rule was built come back
        /// unchanged.
        /// </summary>
        public WindowStationAccessRights WindowStationAccessRights => (WindowStationAccessRights) AccessMask;
    }

    public sealed class WindowStationAuditRule : AuditRule
    {
        /// <summary>
        /// Uses the same fixed non-inherited settings as the access rule, with audit flags in place
        /// of allow or deny.
        /// </summary>
        public WindowStationAuditRule(IdentityReference pIdentityReference, WindowStationAccessRights pAccessRights, AuditFlags pType)
            : base(pIdentityReference, (int) pAccessRights, false, InheritanceFlags.None, PropagationFlags.None, pType)
        {
        }

        public WindowStationAuditRule(string pDomainName, string pAccountName, WindowStationAccessRights pAccessRights, AuditFlags pType)
            : this(new NTAccount(pDomainName, pAccountName), pAccessRights, pType)
        {
        }

        /// <summary>
        /// Reads back the same int mask as a WindowStationAccessRights value.
        /// </summary>
        public WindowStationAccessRights WindowStationAccessRights => (WindowStationAccessRights) AccessMask;
    }

    public sealed class WindowStationSecurity : BaseSecurity
    {
        /// <summary>
        /// Uses the same window-object resource type as desktops, with false as the container flag.
        /// </summary>
        public WindowStationSecurity(nint pWindowStationHandle, AccessControlSections pIncludeSections)
            : base(false, ResourceType.WindowObject, GetReadHandle(pWindowStationHandle), pIncludeSections)
        {
        }

        public override System.Type AccessRightType => typeof(WindowStationAccessRights);

        public override System.Type AccessRuleType => typeof(WindowStationAccessRule);

        public override System.Type AuditRuleType => typeof(WindowStationAuditRule);

        /// <summary>
        /// Discards the inheritance arguments that the base passes in, which matches the
        /// non-inherited rules this type creates.
        /// </summary>
        public override AccessRule AccessRuleFactory(IdentityReference pIdentityReference, int pAccessMask, bool pIsInherited, InheritanceFlags pInheritanceFlags, PropagationFlags pPropagationFlags, AccessControlType pType) => new WindowStationAccessRule(pIdentityReference, (WindowStationAccessRights) pAccessMask, pType);

        public void AddAccessRule(IdentityReference pIdentityReference, WindowStationAccessRights pAccessRights, AccessControlType pType) => AddAccessRule(new WindowStationAccessRule(pIdentityReference, pAccessRights, pType));

        /// <summary>
        /// The domain and account names reach the descriptor as an NTAccount wrapped in a new
        /// access rule.
        /// </summary>
        public void AddAccessRule(string pDomainName, string pAccountName, WindowStationAccessRights pAccessRights, AccessControlType pType) => AddAccessRule(new WindowStationAccessRule(pDomainName, pAccountName, pAccessRights, pType));

        /// <summary>
        /// Builds audit rules from the raw mask and flags only. The inheritance and propagation
        /// arguments are ignored.
        /// </summary>
        public override AuditRule AuditRuleFactory(IdentityReference pIdentityReference, int pAccessMask, bool pIsInherited, InheritanceFlags pInheritanceFlags, PropagationFlags pPropagationFlags, AuditFlags pFlags) => new WindowStationAuditRule(pIdentityReference, (WindowStationAccessRights) pAccessMask, pFlags);
    }
}
