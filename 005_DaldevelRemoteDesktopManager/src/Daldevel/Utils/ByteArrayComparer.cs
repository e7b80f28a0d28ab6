namespace Daldevel.Utils
{
    public static class ByteArrayComparer
    {
        /// <summary>
        /// Compares byte by byte, as unsigned values, like big-endian numbers; a null array or a
        /// shorter array with the same leading bytes sorts first. Gives -1, 0 or 1.
        /// </summary>
        public static int CompareArray(byte[] first, byte[] second)
        {
            if (first == null || second == null)
            {
                return first == null ? (second == null ? 0 : -1) : 1;
            }

            for (var i = 0; i < first.Length && i < second.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return first[i] < second[i] ? -1 : 1;
                }
            }

            return first.Length.CompareTo(second.Length);
        }
    }
}
