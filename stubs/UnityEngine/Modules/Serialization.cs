// Stand-in for the Unity engine serialization callback interface (ISerializationCallbackReceiver).
namespace UnityEngine
{
    // Called around (de)serialization; this stand-in's object cloner and JSON utility may call it.
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
