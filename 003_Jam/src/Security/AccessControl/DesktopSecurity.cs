/*
 * Manages the security descriptor of a desktop object on top of BaseSecurity. It links the
 * desktop-specific rights, access-rule and audit-rule types into the ObjectSecurity factory
 * methods, so rules read from the descriptor come back as the desktop rule types.
 */
using System.Security.AccessControl;
using System.Security.Principal;

namespace Jam.Security.AccessControl
{
    public sealed class DesktopSecurity : BaseSecurity
    {
        /// <summary>
        /// Passes false as the container flag, so the descriptor is treated as non-container and no
        /// inheritance applies.
        /// </summary>
        public DesktopSecurity(nint pDesktopHandle, AccessControlSections pIncludeSections)
            : base(false, ResourceType.WindowObject, GetReadHandle(pDesktopHandle), pIncludeSections)
        {
        }

        public override System.Type AccessRightType => typeof(DesktopAccessRights);

        public override System.Type AccessRuleType => typeof(DesktopAccessRule);

        public override System.Type AuditRuleType => typeof(DesktopAuditRule);

        /// <summary>
        /// Only the mask and the allow or deny type carry over. The inherited, inheritance and
        /// propagation arguments are ignored.
        /// </summary>
        public override AccessRule AccessRuleFactory(IdentityReference pIdentityReference, int pAccessMask, bool pIsInherited, InheritanceFlags pInheritanceFlags, PropagationFlags pPropagationFlags, AccessControlType pType) => new DesktopAccessRule(pIdentityReference, (DesktopAccessRights) pAccessMask, pType);

        public void AddAccessRule(IdentityReference pIdentityReference, DesktopAccessRights pAccessRights, AccessControlType pType) => AddAccessRule(new DesktopAccessRule(pIdentityReference, pAccessRights, pType));

        /// <summary>
        /// The domain and account names are turned into an identity inside DesktopAccessRule before
        /// the rule is added.
        /// </summary>
        public void AddAccessRule(string pDomainName, string pAccountName, DesktopAccessRights pAccessRights, AccessControlType pType) => AddAccessRule(new DesktopAccessRule(pDomainName, pAccountName, pAccessRights, pType));

        /// <summary>
        /// As with access rules, only the mask and audit flags carry over into the created rule.
        /// </summary>
        public override AuditRule AuditRuleFactory(IdentityReference pIdentityReference, int pAccessMask, bool pIsInherited, InheritanceFlags pInheritanceFlags, PropagationFlags pPropagationFlags, AuditFlags pFlags) => new DesktopAuditRule(pIdentityReference, (DesktopAccessRights) pAccessMask, pFlags);
    }
}
