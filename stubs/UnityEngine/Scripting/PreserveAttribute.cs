// Stands in for UnityEngine.Scripting: the code only imports the namespace.
namespace UnityEngine.Scripting
{
    public class PreserveAttribute : System.Attribute
    {
    }
}
