using System;

namespace Jam.Data
{
   /// <summary>
   /// provides a single List Element consisting of two values: an Id and a name
   /// both names are consistent/const
   /// </summary>
   /// <typeparam name="TId">the type for the id</typeparam>
   /// <typeparam name="TName">the type for the name</typeparam>
   public class IdNameListElement<TId, TName>
   {
      #region Private Members

      private readonly TId _mId;

      private readonly TName _mName;

      #endregion Private Members

      #region .Ctors

      /// <summary>
      /// inits a new Instance of IdNameListElement
      /// with the given values
      /// </summary>
      /// <param name="pId">the id</param>
      /// <param name="pName">the name</param>
      public IdNameListElement(TId pId, TName pName)
      {
         _mId = pId;

         _mName = pName;
      }

      #endregion .Ctors

      #region Public Properties

      /// <summary>
      /// gets the internal Id Value
      /// </summary>
      public TId Id
      {
         get { return _mId; }
      }

      /// <summary>
      /// gets the internal Name Value
      /// </summary>
      public TName Name
      {
         get { return _mName; }
      }

      #endregion Public Properties

      #region Members

      /// <summary>
      /// since the values are const and they are treated
      /// equal if the corresponding values are equal,
      /// we also overload the equal operators
      /// </summary>
      /// <param name="pCompare">the first object to compare to the second object</param>
      /// <param name="pCompareTo">the second object to compare to</param>
      /// <returns>return true if both are equal, otherwise false</returns>
      public static bool operator ==(IdNameListElement<TId, TName> pCompare, IdNameListElement<TId, TName> pCompareTo)
      {
         // Two nulls are equal, and a null left side against a non-null right side is unequal.
         if ((object)pCompare == null)
         {
            return (object)pCompareTo == null;
         }

         // Delegates to the virtual Equals of the left operand.
         return pCompare.Equals(pCompareTo);
      }

      /// <summary>
      /// since the values are const and they are treated
      /// equal if the corresponding values are equal,
      /// we also overload the unequal operator
      /// </summary>
      /// <param name="pCompare">the first object to compare to the second object</param>
      /// <param name="pCompareTo">the second object to compare to</param>
      /// <returns>return false if both are equal, otherwise true</returns>
      public static bool operator !=(IdNameListElement<TId, TName> pCompare, IdNameListElement<TId, TName> pCompareTo)
      {
         // Defined through == so the two operators always agree.
         return !(pCompare == pCompareTo);
      }

      /// <summary>
      /// overriden to support equal operators
      /// </summary>
      /// <param name="obj">the object to compare to</param>
      /// <returns>true if Id and Name are equal, otherwise false</returns>
      public override bool Equals(object obj)
      {
         IdNameListElement<TId, TName> other = obj as IdNameListElement<TId, TName>;
         if ((object)other == null)
         {
            return false;
         }

         return object.Equals(_mId, other._mId) && object.Equals(_mName, other._mName);
      }

      /// <summary>
      /// overriden to support equal operators
      /// </summary>
      /// <returns>the HashCode</returns>
      public override int GetHashCode()
      {
         // Combines the hashes of Id and Name.
         int hash = _mId == null ? 0 : _mId.GetHashCode();
         return hash * 31 + (_mName == null ? 0 : _mName.GetHashCode());
      }

      /// <summary>
      /// the object was a simple object until now, now it is possible to be globalized
      /// and we need to return the names of the local strings here
      /// </summary>
      /// <returns>the name, normally the Id string of the type</returns>
      public override string ToString()
      {
         // Name must not be null, otherwise this throws.
         return Name.ToString();
      }

      #endregion Members
   }
}
