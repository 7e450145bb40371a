/*
 * Changes the access-control list of a directory by adding a rule, removing a rule, or turning off
 * inheritance. Each method reads the current security descriptor, changes it in memory, and writes
 * it back; the change only takes effect on the final SetAccessControl call.
 */
using System.IO;
using System.Security.AccessControl;

namespace Jam.IO {
	public static class FilePermissions {
		public static void AddDirectorySecurity(string p_FileName, string p_Account, FileSystemRights p_Rights, InheritanceFlags p_Inheritance, PropagationFlags p_Propagation, AccessControlType p_ControlType) {
			DirectoryInfo _DirectoryInfo = new DirectoryInfo(p_FileName);
			DirectorySecurity _DirectorySecurity = _DirectoryInfo.GetAccessControl();

			_DirectorySecurity.AddAccessRule(new FileSystemAccessRule(p_Account, p_Rights, p_Inheritance, p_Propagation, p_ControlType));

			_DirectoryInfo.SetAccessControl(_DirectorySecurity);
		}

		/// <summary>
		/// The rule is built without inheritance or propagation flags, and RemoveAccessRule removes
		/// rights from a matching explicit rule for that account and control type.
		/// </summary>
		public static void RemoveDirectorySecurity(string p_FileName, string p_Account, FileSystemRights p_Rights, AccessControlType p_ControlType) {
			DirectoryInfo _DirectoryInfo = new DirectoryInfo(p_FileName);
			DirectorySecurity _DirectorySecurity = _DirectoryInfo.GetAccessControl();

			_DirectorySecurity.RemoveAccessRule(new FileSystemAccessRule(p_Account, p_Rights, p_ControlType));

			_DirectoryInfo.SetAccessControl(_DirectorySecurity);
		}
		public static void RemoveInheritablePermissons(string p_FileName) {
			DirectoryInfo _DirectoryInfo = new DirectoryInfo(p_FileName);
			DirectorySecurity _DirectorySecurity = _DirectoryInfo.GetAccessControl();

			// The first argument blocks rules inherited from parent directories. The second
			// argument false discards those inherited rules instead of copying them in as explicit
			// rules, so only the directory's own explicit rules remain.
			_DirectorySecurity.SetAccessRuleProtection(true, false);

			_DirectoryInfo.SetAccessControl(_DirectorySecurity);
		}
	}
}
