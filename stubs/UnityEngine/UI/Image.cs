// Stands in for UnityEngine.UI.Image as a data holder: sprite, colour, material.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Material material = new Material();

        public void SetNativeSize()
        {
        }
    }
}
