/*
 * Runs same-typed validators in the order they were added and stops at the first failure,
 * returning that validator's own result. Because the chain is itself a validator and a collection,
 * chains can nest and can be filled with collection initializers. The collection members forward
 * to the private list.
 */
using System.Collections;
using System.Collections.Generic;


namespace Jam.Validation
{
    public class ValidatorChain<TValue> : ValidatorBase<TValue>, ICollection<IValidator<TValue>>
    {
        public override ValidationResult Validate(TValue pValue)
        {
            foreach (var validator in this.mValidators)
            {
                var validationResult = validator.Validate(pValue);

                if (validationResult.IsValid == false)
                    return validationResult;
            }

            // An empty chain, or one whose members all pass, yields a success with no message.
            return new ValidationResult(true);
        }

        #region ICollection members
        public int Count => this.mValidators.Count;
        public bool IsReadOnly => this.mValidators.IsReadOnly;

        public IEnumerator<IValidator<TValue>> GetEnumerator()
        {
            return this.mValidators.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Add(IValidator<TValue> pItem)
        {
            this.mValidators.Add(pItem);
        }
        public void Clear()
        {
            this.mValidators.Clear();
        }
        public bool Contains(IValidator<TValue> pItem)
        {
            return this.mValidators.Contains(pItem);
        }
        public void CopyTo(IValidator<TValue>[] pArray, int pArrayIndex)
        {
            this.mValidators.CopyTo(pArray, pArrayIndex);
        }
        public bool Remove(IValidator<TValue> pItem)
        {
            return this.mValidators.Remove(pItem);
        }

        /// <summary>
        /// A List, so IsReadOnly is false and duplicates are allowed; a validator added twice runs
        /// twice.
        /// </summary>
        private readonly IList<IValidator<TValue>> mValidators = new List<IValidator<TValue>>();
        #endregion
    }
}
