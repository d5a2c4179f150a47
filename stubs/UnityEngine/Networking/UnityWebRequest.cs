// Stands in for UnityEngine.Networking: the code only imports the namespace.
namespace UnityEngine.Networking
{
    /// <summary>
    /// Empty here, unlike Unity's UnityWebRequest, which sends HTTP requests.
    /// </summary>
    public class UnityWebRequest
    {
    }
}
