// Replacement of the outside utility library LB_Utility for this project, written from its callers: general extensions.
using System.Collections.Generic;
using System.Linq;

namespace LB_Utility.Extensions
{
    /// <summary>
    /// Extensions of sequences, strings and flags.
    /// </summary>
    public static class GeneralExtensions
    {
        /// <summary>
        /// A random element of the sequence; default on an empty sequence.
        /// </summary>
        public static T GetRandomElement<T>(this IEnumerable<T> _source)
        {
            IList<T> liElements = _source as IList<T> ?? _source.ToList();
            if (liElements.Count == 0)
                return default;

            return liElements[UnityEngine.Random.Range(0, liElements.Count)];
        }

        /// <summary>
        /// True when the string is null or empty.
        /// </summary>
        public static bool IsNullOrEmpty(this string _str)
        {
            return string.IsNullOrEmpty(_str);
        }

        /// <summary>
        /// True when every bit of the flag is set in the value.
        /// </summary>
        public static bool bHasFlag(this int _iValue, int _iFlag)
        {
            return (_iValue & _iFlag) == _iFlag;
        }
    }
}
