// Replacement of the outside utility library LB_Utility for this project, written from its callers: save callbacks.
namespace LB_Utility.Unity.EasySave3
{
    /// <summary>
    /// An object told before it is saved and after it is loaded.
    /// </summary>
    public interface ICustomSerializationCallbackReceiver
    {
        /// <summary>
        /// Called before the object is saved.
        /// </summary>
        void OnBeforeCustomSerialize();

        /// <summary>
        /// Called after the object is loaded.
        /// </summary>
        void OnAfterCustomDeserialize();
    }
}
