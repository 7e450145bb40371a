namespace Jam.Interop.ADGroupUtils
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.InteropServices;
  using System.Security.Principal;

  #region Interface: IADGroupHelper

  [
    Guid("A01BC176-EE29-4DE2-88DD-CB61EC9B720C"),
    ComVisible(true),
  ]
  public interface IADGroupHelper
  {
    /// <summary>
    /// Gets the groups of ad user.
    /// </summary>
    /// <param name="pUpn">The username</param>
    /// <returns></returns>
    Jam.Interop.IStringEnumerator GetGroupsOfAdUser(string pUpn);
  }

  #endregion

  #region ADGroupHelper

  [
    ComDefaultInterface(typeof (IADGroupHelper)),
    ProgId("Cysaren.Interop.ADGroupUtils.ADGroupHelper"),
  ]
  public class ADGroupHelper : IADGroupHelper
  {
    /// <summary>
    /// Gets the groups of ad user.
    /// </summary>
    /// <param name="pUpn">The username</param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException">
    /// </exception>
    /// <exception cref="NotSupportedException">
    /// </exception>
    /// <exception cref="UnauthorizedAccessException">
    /// </exception>
    public IStringEnumerator GetGroupsOfAdUser(string pUpn)
    {
      IdentityReferenceCollection groups = null;

      // This constructor takes a user principal name and needs a domain account; the identity is
      // disposed right after its group list has been read.
      using (WindowsIdentity usr = new WindowsIdentity(pUpn))
      {
        groups = usr.Groups;
      }
      List<string> nameList = new List<string>();

      // Translate throws IdentityNotMappedException for a group SID that has no account name.
      foreach(IdentityReference item in groups)
      {
        string[] name = item.Translate(typeof (NTAccount)).ToString().Split('\\');
        if ((name.Length == 2))
          nameList.Add(name[1]);
      }

      return new StringEnumerator(nameList);
    }
  }

  #endregion

} //namespace Jam.Interop.ADGroupUtils
