/*
 * Browser and device description types: a platform enum whose default is Unknown, browser info
 * held as strings, and screen details such as size, pixel ratio, aspect ratio, orientation and
 * fullscreen state.
 */
namespace org.ElvoMex.ToolsWebGL
{
    public enum PlatformType
    {
        Unknown,
        iOS,
        Android,
        OtherMobile,
        PC
    }

    public class BrowserInfo
    {
        public string platformType;
        public string browserName;
        public string osName;
    }

    public class DetailedDeviceInfo
    {
        public int width;
        public int height;
        public float pixelRatio;
        public float aspectRatio;
        public string orientation;
        public bool isFullscreen;
        public bool canRequestFullscreen;
    }
}
