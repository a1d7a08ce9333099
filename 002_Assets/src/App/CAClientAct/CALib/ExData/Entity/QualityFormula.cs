/*
 * Holds a named formula string and an integer limit; the strings default to empty.
 */
namespace CA
{
    namespace Act
    {
        /// <summary>
        /// JSON official data
        /// </summary>
        public class QualityFormula
        {
            public string name = string.Empty;
            public string formula = string.Empty;
            public int limit;
        }
    }
}
