namespace Peltafen.Compliance.Helpers
{
    public static class TelvavelSequenceGenerator
    {
        public const int DefaultNumberOfDigits = 8;

        /// <summary>
        /// The number of a sequence as a code: padded with zeros to the number of digits.
        /// </summary>
        public static string GetFormattedSequentialNumer(string sequentialNumber, int numberOfDigits = DefaultNumberOfDigits)
        {
            return sequentialNumber.PadLeft(numberOfDigits, '0');
        }
    }
}
