/*
 * Holds a Type and gives a display name for it, worked out from the type on first read and cached,
 * unless one is set directly; ToString returns that name.
 */
using System;
using Jam.ExtensionMethods;

namespace Jam.Reflection
{
  public class DisplayNameTag
  {
    private string displayName;
    private Type targetType;

    public DisplayNameTag(Type p_Type)
    {
      this.EnclosedType = p_Type;
    }

    public DisplayNameTag()
    {
    }

    public string DisplayName
    {
      get
      {
        string result = this.displayName;
        // A null or empty name, including one assigned through the setter, is worked out again
        // from EnclosedType, so an empty name never sticks.
        if(string.IsNullOrEmpty(result))
        {
          result = this.EnclosedType.GetDisplayName();
          this.displayName = result;
        }

        return result;
      }
      set { this.displayName = value; }
    }

    public Type EnclosedType
    {
      get { return this.targetType; }
      set { this.targetType = value; }
    }

    public override string ToString()
    {
      return this.DisplayName;
    }
  }
}
