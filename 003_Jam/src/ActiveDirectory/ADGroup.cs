/*
 * Holds one directory group identified by a SID that is fixed at construction. Domain, account
 * name and display name are plain settable values. The distinguished name is looked up from the
 * SID on its first read and then kept.
 */
namespace Jam.ActiveDirectory
  {
  public class ADGroup
    {
    private string mGroupDN;
    private readonly string mSID;
    private string mDomain;
    private string mSamAccountName;
    private string mDisplayName;

    /// <summary>
    /// Shared instance whose SID is the literal prefix joined to the ConvertX result; it is built
    /// once, when the class is first used.
    /// </summary>
    public static readonly ADGroup cDomainAdmins = new ADGroup("S-1-5-21-" + EvtaLin.Utils.ConvertX("0RvIc1C2d6ulfdPB", 234981567));

    /// <summary>
    /// Initializes an instance of the ADGroup class from the objects SID.
    /// </summary>
    /// <param name="pSID">The objects SID.</param>
    public ADGroup(string pSID)
      {
      mSID = pSID;
      }

    public string GroupDN
      {
      get
        {
        // A null or empty cached value triggers the lookup, so a lookup that returns empty is
        // repeated on every read.
        if (string.IsNullOrEmpty(mGroupDN))
          {
          mGroupDN = ADUser.CreateDistinguishedNameBySid(SID);
          }

        return mGroupDN;
        }
      }

    public string SID
      {
      get
        {
        return mSID;
        }
      }

    public string Domain
      {
      get
        {
        return mDomain;
        }
      set
        {
        mDomain = value;
        }
      }

    public string SamAccountName
      {
      get
        {
        return mSamAccountName;
        }
      set
        {
        mSamAccountName = value;
        }
      }

    public string DisplayName
      {
      get
        {
        return mDisplayName;
        }
      set
        {
        mDisplayName = value;
        }
      }
    }
  }
