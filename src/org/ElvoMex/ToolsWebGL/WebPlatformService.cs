using System;
using UnityEngine;
using static org.ElvoMex.Core.Settings;

namespace org.ElvoMex.ToolsWebGL
{
    /// <summary>
    /// Enhanced platform service for WebGL builds with comprehensive device detection.
    /// Provides detailed information about browser, device, and platform capabilities.
    /// </summary>
    public class WebPlatformService : MonoBehaviour
    {
        public static WebPlatformService Instance;

        /// <summary>
        /// Always 0 here, so IsPlatformPWA depends only on the URL.
        /// </summary>
        private static int IsPWA()
        {
            return 0;
        }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            // Runs in Start. Until then CurrentPlatform is Unknown and IsMobile returns false.
            DetectPlatform();
        }

        private void OnDestroy()
        {
            // Cleanup if needed
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Detects the current platform and device information.
        /// </summary>
        public void DetectPlatform()
        {
            // Web environment: use simple fallback detection via Unity Application.platform
            CurrentPlatform = GetFallbackPlatform();
            // Published when DetectPlatform runs. Calling it again refreshes the value.
            GlobalModel.Set("IsMobile", IsMobile());
        }

        /// <summary>
        /// Parses platform string to PlatformType enum.
        /// </summary>
        private PlatformType ParsePlatform(string platformString)
        {
            // Exact, case-sensitive match. Any other string maps to Unknown.
            return platformString switch
            {
                "iOS" => PlatformType.iOS,
                "Android" => PlatformType.Android,
                "OtherMobile" => PlatformType.OtherMobile,
                "PC" => PlatformType.PC,
                _ => PlatformType.Unknown
            };
        }

        /// <summary>
        /// Fallback platform detection using Unity's Application.platform.
        /// </summary>
        private PlatformType GetFallbackPlatform()
        {
            // A WebGL build reports WebGLPlayer on every device, so phones in a browser map to PC.
            // The editor maps to Unknown.
            return Application.platform switch
            {
                RuntimePlatform.IPhonePlayer => PlatformType.iOS,
                RuntimePlatform.Android => PlatformType.Android,
                RuntimePlatform.WebGLPlayer => PlatformType.PC,
                RuntimePlatform.WindowsPlayer => PlatformType.PC,
                RuntimePlatform.LinuxPlayer => PlatformType.PC,
                RuntimePlatform.OSXPlayer => PlatformType.PC,
                _ => PlatformType.Unknown
            };
        }

        /// <summary>
        /// Current platform type.
        /// </summary>
        public PlatformType CurrentPlatform { get; private set; } = PlatformType.Unknown;

        /// <summary>
        /// User agent string from the browser.
        /// </summary>
        public string UserAgent { get; private set; } = string.Empty;

        /// <summary>
        /// Detect mobile devices by User-Agent (not OS-dependent).
        /// </summary>
        public bool IsMobileByUserAgent { get; private set; }

        /// <summary>
        /// Detailed browser information.
        /// </summary>
        public BrowserInfo BrowserDetails { get; private set; } = new BrowserInfo();

        /// <summary>
        /// Detailed device information.
        /// </summary>
        public DetailedDeviceInfo DeviceDetails { get; private set; }

        /// <summary>
        /// Check if current platform is mobile.
        /// </summary>
        public bool IsMobile()
        {
            return CurrentPlatform == PlatformType.Android ||
                   CurrentPlatform == PlatformType.iOS ||
                   CurrentPlatform == PlatformType.OtherMobile;
        }

        /// <summary>
        /// Check if current platform is mobile.
        /// </summary>
        public bool IsMainMobile()
        {
            // Unlike IsMobile, this excludes OtherMobile.
            return CurrentPlatform == PlatformType.Android ||
                   CurrentPlatform == PlatformType.iOS;
        }

        /// <summary>
        /// Check if current platform is PC/Desktop.
        /// </summary>
        public bool IsPC()
        {
            return CurrentPlatform == PlatformType.PC;
        }

        /// <summary>
        /// Check if current platform is iOS.
        /// </summary>
        public bool IsiOS()
        {
            return CurrentPlatform == PlatformType.iOS;
        }

        /// <summary>
        /// Check if current platform is Android.
        /// </summary>
        public bool IsAndroid()
        {
            return CurrentPlatform == PlatformType.Android;
        }

        /// <summary>
        /// Check if current platform is other mobile.
        /// </summary>
        public bool IsOtherMobile()
        {
            return CurrentPlatform == PlatformType.OtherMobile;
        }

        /// <summary>
        /// Check if the device is a tablet.
        /// </summary>
        public bool IsTablet()
        {
            // Exact, case-sensitive string compare.
            return BrowserDetails != null &&
                   BrowserDetails.platformType == "tablet";
        }

        /// <summary>
        /// Check if the device is a desktop.
        /// </summary>
        public bool IsDesktop()
        {
            return BrowserDetails != null &&
                   BrowserDetails.platformType == "desktop";
        }

        /// <summary>
        /// Check if the device is a mobile phone.
        /// </summary>
        public bool IsMobilePhone()
        {
            return BrowserDetails != null &&
                   BrowserDetails.platformType == "mobile";
        }

        /// <summary>
        /// Get browser name.
        /// </summary>
        public string GetBrowserName()
        {
            return BrowserDetails?.browserName ?? "Unknown";
        }

        /// <summary>
        /// Get OS name.
        /// </summary>
        public string GetOSName()
        {
            return BrowserDetails?.osName ?? "Unknown";
        }

        /// <summary>
        /// Get screen size.
        /// </summary>
        public Vector2Int GetScreenSize()
        {
            if (DeviceDetails != null)
            {
                return new Vector2Int(DeviceDetails.width, DeviceDetails.height);
            }

            return new Vector2Int(Screen.width, Screen.height);
        }

        /// <summary>
        /// Get device pixel ratio.
        /// </summary>
        public float GetPixelRatio()
        {
            return DeviceDetails?.pixelRatio ?? 1.0f;
        }

        /// <summary>
        /// Get device aspect ratio.
        /// </summary>
        public float GetAspectRatio()
        {
            if (DeviceDetails != null)
            {
                return DeviceDetails.aspectRatio;
            }

            // Float division: a height of 0 gives Infinity, or NaN if both sizes are 0, instead of
            // throwing.
            return (float)Screen.width / Screen.height;
        }

        /// <summary>
        /// Get device orientation.
        /// </summary>
        public string GetOrientation()
        {
            return DeviceDetails?.orientation ?? "unknown";
        }

        /// <summary>
        /// Check if device is in fullscreen.
        /// </summary>
        public bool IsFullscreen()
        {
            return DeviceDetails?.isFullscreen ?? false;
        }

        /// <summary>
        /// Check if fullscreen can be requested.
        /// </summary>
        public bool CanRequestFullscreen()
        {
            return DeviceDetails?.canRequestFullscreen ?? false;
        }

        public static bool IsPlatformPWA()
        {
            // Case-sensitive substring match anywhere in the URL.
            return IsPWA() == 1 || Application.absoluteURL.Contains("pwa=true");
        }

        /// <summary>
        /// Get mobile platform type.
        /// </summary>
        public string GetMobileType()
        {
            // These labels differ from the strings ParsePlatform accepts ("Other Mobile",
            // "Desktop"), so they do not round-trip.
            return CurrentPlatform switch
            {
                PlatformType.iOS => "iOS",
                PlatformType.Android => "Android",
                PlatformType.OtherMobile => "Other Mobile",
                PlatformType.PC => "Desktop",
                _ => "Unknown"
            };
        }
    }
}
