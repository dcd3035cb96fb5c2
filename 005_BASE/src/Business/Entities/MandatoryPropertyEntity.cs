using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A property of new entries that the data source makes mandatory, with its length rules.</summary>
    [Serializable]
    public class MandatoryPropertyEntity
    {
        /// <summary>The longest allowed value; 0 for no maximum.</summary>
        public int MaximumLength { get; set; }

        /// <summary>The shortest allowed value; 0 for no minimum.</summary>
        public int MinimumLength { get; set; }

        /// <summary>The property (a value of the data source's enum of entry properties).</summary>
        [XmlIgnore]
        public Enum Property { get; set; }

        /// <summary>Which length rule a value of <paramref name="length"/> characters breaks, if any.</summary>
        public MandatoryPropertyLengthResult VerifyLength(int length)
        {
            bool hasMinimum = this.MinimumLength > 0;
            bool hasMaximum = this.MaximumLength > 0;

            if (hasMinimum && hasMaximum && this.MinimumLength == this.MaximumLength)
            {
                return length == this.MinimumLength ? MandatoryPropertyLengthResult.Valid : MandatoryPropertyLengthResult.Exact;
            }

            if (hasMinimum && hasMaximum)
            {
                return length < this.MinimumLength || length > this.MaximumLength
                    ? MandatoryPropertyLengthResult.MinimumAndMaximum
                    : MandatoryPropertyLengthResult.Valid;
            }

            if (hasMinimum && length < this.MinimumLength)
            {
                return MandatoryPropertyLengthResult.Minimum;
            }

            if (hasMaximum && length > this.MaximumLength)
            {
                return MandatoryPropertyLengthResult.Maximum;
            }

            return MandatoryPropertyLengthResult.Valid;
        }
    }

    public enum MandatoryPropertyLengthResult
    {
        Valid = 0,
        Minimum = 1,
        Maximum = 2,
        MinimumAndMaximum = 3,
        Exact = 4
    }
}
