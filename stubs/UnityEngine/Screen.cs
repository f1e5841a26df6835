// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.

namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        AutoRotation,
        Landscape = LandscapeLeft
    }

    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        FaceUp,
        FaceDown
    }

    /// <summary>
    /// The device screen, set by the host: 1080 × 1920 Portrait at start. Setting a landscape
    /// orientation on a tall screen (or a portrait one on a wide screen) swaps width and height.
    /// </summary>
    public static class Screen
    {
        static ScreenOrientation current = ScreenOrientation.Portrait;

        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;

        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;

        /// <summary>
        /// Reads the orientation the screen has. Setting AutoRotation (or Unknown) keeps the
        /// current one, since no sensor turns this screen.
        /// </summary>
        public static ScreenOrientation orientation
        {
            get { return current; }
            set
            {
                bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                if (!landscape && !portrait)
                {
                    return;
                }
                if ((landscape && height > width) || (portrait && width > height))
                {
                    int oldWidth = width;
                    width = height;
                    height = oldWidth;
                }
                current = value;
            }
        }

        internal static void ResetDefaults()
        {
            width = 1080;
            height = 1920;
            current = ScreenOrientation.Portrait;
            autorotateToPortrait = true;
            autorotateToPortraitUpsideDown = true;
            autorotateToLandscapeLeft = true;
            autorotateToLandscapeRight = true;
        }
    }

    /// <summary>Device input, set by the host.</summary>
    public static class Input
    {
        /// <summary>How the device is held; Portrait by default.</summary>
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;
    }
}
