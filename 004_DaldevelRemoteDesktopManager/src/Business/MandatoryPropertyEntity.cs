namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A property an entry must fill in, with the length its value must have (0 for no limit;
    /// a minimum equal to the maximum asks for that exact length).
    /// </summary>
    public class MandatoryPropertyEntity
    {
        public int MaximumLength { get; set; }

        public int MinimumLength { get; set; }

        public MandatoryProperty Property { get; set; }

        public MandatoryPropertyLengthResult VerifyLength(int length)
        {
            bool hasMinimum = MinimumLength > 0;
            bool hasMaximum = MaximumLength > 0;

            if (hasMinimum && hasMaximum)
            {
                if (MinimumLength == MaximumLength)
                {
                    return length == MinimumLength ? MandatoryPropertyLengthResult.Valid : MandatoryPropertyLengthResult.ExactLength;
                }

                return length < MinimumLength || length > MaximumLength ? MandatoryPropertyLengthResult.BetweenMinimumAndMaximumLength : MandatoryPropertyLengthResult.Valid;
            }

            if (hasMinimum && length < MinimumLength)
            {
                return MandatoryPropertyLengthResult.MinimumLength;
            }

            if (hasMaximum && length > MaximumLength)
            {
                return MandatoryPropertyLengthResult.MaximumLength;
            }

            return MandatoryPropertyLengthResult.Valid;
        }
    }
}
