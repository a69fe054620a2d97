// Replacement of the outside utility library LB_Utility for this project, written from its callers: index arithmetic.
namespace LB_Utility.Maths
{
    /// <summary>
    /// Arithmetic helpers.
    /// </summary>
    public static class IndexMaths
    {
        /// <summary>
        /// Adds the offset to the index and wraps the result into 0..length-1.
        /// </summary>
        public static void ModifyZeroBasedIndex(ref this int r_iIndex, int _iOffset, int _iLength)
        {
            int iIndex = (r_iIndex % _iLength + _iOffset % _iLength) % _iLength;
            r_iIndex = iIndex < 0 ? iIndex + _iLength : iIndex;
        }
    }
}
