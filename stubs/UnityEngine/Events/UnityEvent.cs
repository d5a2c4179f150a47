// Stands in for UnityEngine.Events: the code only imports the namespace.
namespace UnityEngine.Events
{
    /// <summary>
    /// Empty here, unlike Unity's UnityEvent, which has AddListener and Invoke.
    /// </summary>
    public class UnityEvent
    {
    }
}
