using System;
using UnityEngine;
using UnityEngine.Localization;

namespace ELLEDEX.Loca
{
	/// <summary>
	/// Serializable wrapper of a LocalizedString.
	/// </summary>
	[Serializable]
	public class CustomLocalizedString
	{
		#region Configuration
		[SerializeField] private LocalizedString m_localizedString;
		#endregion Configuration

		#region Member Methods
		/// <summary>
		/// Wraps the given localized string.
		/// </summary>
		public CustomLocalizedString(LocalizedString _localizedString)
		{
			m_localizedString = _localizedString;
		}

		/// <summary>
		/// The text of the string in the current locale, or an empty string when no entry is set.
		/// </summary>
		public string strGetLocalizedText()
		{
			if (m_localizedString == null || m_localizedString.IsEmpty)
				return string.Empty;

			return m_localizedString.GetLocalizedString();
		}
		#endregion Member Methods
	}
}
