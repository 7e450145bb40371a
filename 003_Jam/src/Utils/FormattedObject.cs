/*
 * Pairs a value string with a unit and renders them as "value unit". The unit text is either set
 * directly or taken by position from an enum type's values. ToString shows InvalidString instead
 * whenever that is set. It also clamps Index to the last enum value before reading it, and falls
 * back to the stored unit text if anything throws.
 */
namespace Jam.Utils
{
    public class FormattedObject
    {
        /// <summary>
        /// This is a position into Enum.GetValues of Unit, which returns the values sorted by their
        /// underlying numbers rather than in declaration order.
        /// </summary>
        private int index;
        private string invalidString;
        private string unitString;
        private System.Type unit;
        private string value;

        public FormattedObject()
        {
        }

        public FormattedObject(string pValue, System.Type pUnit)
        {
            this.Unit = pUnit;
            this.Value = pValue;
        }

        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        public string InvalidString
        {
            get { return this.invalidString; }
            set { this.invalidString = value; }
        }

        public System.Type Unit
        {
            get { return this.unit; }
            set { this.unit = value; }
        }

        public string UnitString
        {
            get
            {
                // The first non-empty result is cached, and later changes to Index or Unit only
                // take effect here after the cache is set empty again.
                if (string.IsNullOrEmpty(this.unitString))
                {
                    // Only types whose direct base is System.Enum count. Unlike ToString, this
                    // does not clamp Index, so an index past the last value makes GetValue throw.
                    if ((this.Unit != null) && (this.Unit.BaseType == typeof(System.Enum)))
                    {
                        this.unitString = System.Enum.GetValues(this.Unit).GetValue(this.Index).ToString();
                    }
                }
                return this.unitString;
            }
            set { this.unitString = value; }
        }

        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public override string ToString()
        {
            string result;
            try
            {
                int maxIndex = 0;
                if (string.IsNullOrEmpty(this.InvalidString))
                {
                    if ((this.Unit != null) && (this.Unit.BaseType == typeof(System.Enum)))
                    {
                        maxIndex = System.Enum.GetValues(this.Unit).Length - 1;
                        // Only the upper bound is clamped. With 3 enum values and Index 5,
                        // maxIndex is 2 and Index becomes 2. A negative Index makes GetValue
                        // throw, which the catch handles.
                        if (this.Index > maxIndex)
                        {
                            this.Index = maxIndex;
                        }
                        // Whenever Unit is an enum, this overwrites any unit text the caller set.
                        this.UnitString = System.Enum.GetValues(this.Unit).GetValue(this.Index).ToString();
                    }
                }
                else
                {
                    result = this.InvalidString;
                    return result;
                }
            }
            catch (System.Exception)
            {
                // On any failure the text is built from whatever the stored unit string holds,
                // read directly so that the lookup is not repeated.
                result = this.Value + @" " + this.unitString;
                return result;
            }
            // With no unit text the result is just Value, with no trailing space.
            if (string.IsNullOrEmpty(this.UnitString))
            {
                result = this.Value;
            }
            else
            {
                result = this.Value + @" " + this.UnitString;
            }
            return result;
        }
    }
}
