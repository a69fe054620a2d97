// Stand-in of the Unity Localization package for this project: a string table reference; there are no string tables, so it answers the entry itself.
using System;

namespace UnityEngine.Localization
{
    /// <summary>
    /// A reference to an entry of a string table.
    /// </summary>
    [Serializable]
    public class LocalizedString
    {
        [SerializeField] private string m_strTableReference;
        [SerializeField] private string m_strEntryReference;

        public LocalizedString()
        {
        }

        public LocalizedString(string tableReference, string entryReference)
        {
            m_strTableReference = tableReference;
            m_strEntryReference = entryReference;
        }

        /// <summary>
        /// True when no entry is referenced.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(m_strEntryReference);

        /// <summary>
        /// The text of the entry; without string tables, the entry reference itself.
        /// </summary>
        public string GetLocalizedString()
        {
            return m_strEntryReference;
        }
    }
}
