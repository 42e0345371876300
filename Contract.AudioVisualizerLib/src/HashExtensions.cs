using System.Collections.Generic;

namespace Contract.AudioVisualizerLib
{
    /// <summary>
    /// Hash of a list's contents, in order, with the same 19/87 scheme as the settings classes, so
    /// lists that are equal element by element hash alike. A null element counts as 0.
    /// </summary>
    public static class HashExtensions
    {
        public static int SequenceHashCode<T>(this IEnumerable<T> source)
        {
            unchecked
            {
                int hash = 19;
                foreach (T item in source)
                    hash = hash * 87 + (item?.GetHashCode() ?? 0);

                return hash;
            }
        }
    }
}
