namespace Jam.Data
{
   /// <summary>
   /// provides a single List Element consisting of three values:
   /// 1) an Id
   /// 2) a name and
   /// 3) some description
   /// </summary>
   /// <typeparam name="TId">the type for the id</typeparam>
   /// <typeparam name="TName">the type for the name</typeparam>
   /// <typeparam name="TDescription">the type for the description</typeparam>
   public class IdNameDescriptionListElement<TId, TName, TDescription> :
      IdNameListElement<TId, TName>
   {
      #region Private Members

      /// <summary>
      /// The description never changes after construction. Equality, hashing and ToString come from
      /// the base class, so they do not use it.
      /// </summary>
      private readonly TDescription _mDescription;

      #endregion Private Members

      #region .Ctors

      /// <summary>
      /// inits a new Instance of IdNameListElement with the given values
      /// </summary>
      /// <param name="pId">the Id</param>
      /// <param name="pName">the Name</param>
      /// <param name="pDescription">the Description</param>
      public IdNameDescriptionListElement(TId pId, TName pName, TDescription pDescription) :
         base(pId, pName)
      {
         _mDescription = pDescription;
      }
      #endregion .Ctors

      #region Public Properties

      /// <summary>
      /// gets the internal Description Value
      /// </summary>
      public TDescription Description
      {
         get { return _mDescription; }
      }

      #endregion Public Properties
   }
}
