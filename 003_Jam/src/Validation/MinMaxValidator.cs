/*
 * Checks that a value lies between an optional lower and an optional upper bound, both held as
 * objects and converted to the value's own runtime type before each comparison. The constructor
 * requires at least one bound. Validate tests the minimum first, then the maximum, and returns the
 * first failure with a message built from resource strings.
 */
using System;
using System.Collections;
using System.Globalization;
using Jam.ExtensionMethods;

namespace Jam.Validation
{
    public class MinMaxValidator : ValidatorBase<object>
    {
        public MinMaxValidator(object pMinValue, object pMaxValue)
        {
            // With both bounds null there would be nothing to compare against, so construction
            // fails.
            if (pMinValue == null && pMaxValue == null)
                throw new InvalidOperationException();

            this.MinValue = pMinValue;
            this.MaxValue = pMaxValue;
        }


        public object MinValue { get; set; }
        public object MaxValue { get; set; }

        public override ValidationResult Validate(object pValue)
        {
            // A null pValue throws here. Its type decides what both bounds become: MinValue 5
            // checked against the double 4.5 is converted to 5.0, so 4.5 fails.
            var valueType = pValue.GetType();


            if (this.MinValue != null)
            {
                object minValue;
                minValue = Convert.ChangeType(this.MinValue, valueType, CultureInfo.InvariantCulture);

                // Comparer.Default needs both sides comparable and of one type, which the
                // conversion above provides. When a maximum is also set, the message names both
                // bounds.
                if (Comparer.Default.Compare(pValue, minValue) < 0)
                    return new ValidationResult(false, this.MaxValue == null ? ValidatorResource.ErrorString_Value.FormatStringInv(pValue) + " " + ValidatorResource.ErrorString_ShouldBeGreaterOrEqual.FormatStringInv(this.MinValue) : ValidatorResource.ErrorString_Value.FormatStringInv(pValue) + " " + ValidatorResource.ErrorString_ShouldBeBetween.FormatStringInv(this.MinValue, this.MaxValue));
            }
            if (this.MaxValue != null)
            {
                object maxValue;
                maxValue = Convert.ChangeType(this.MaxValue, valueType, CultureInfo.InvariantCulture);

                if (Comparer.Default.Compare(pValue, maxValue) > 0)
                    return new ValidationResult(false, this.MinValue == null ? ValidatorResource.ErrorString_Value.FormatStringInv(pValue) + " " + ValidatorResource.ErrorString_ShouldBeLessOrEqual.FormatStringInv(this.MaxValue) : ValidatorResource.ErrorString_Value.FormatStringInv(pValue) + " " + ValidatorResource.ErrorString_ShouldBeBetween.FormatStringInv(this.MinValue, this.MaxValue));
            }

            return new ValidationResult(true);
        }
    }
}
