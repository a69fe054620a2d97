/*
 * Unity component holding a configurable file-name prefix for character customization data, plus
 * folder and destination path fields, behind a public Convert entry point.
 */
using UnityEngine;

namespace ELLEDEX.CharacterCreation
{
    public class CharacterCharToCustomizationDataConverter : MonoBehaviour
    {
        #region Data
        [SerializeField, Tooltip("Prefix that is used in the file name. F.e. CharacterCustomizationData_LostSchoolmate_")]
        private string m_strCharacterNamePrefix = "CharacterCustomizationData_LostSchoolmate_";

        private string m_strFolderPath;
        private string m_strDestinationPath;
        #endregion data

        public void Convert()
        {
        }
    }
}
