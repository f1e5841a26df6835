/*
 * Checks how PromotCanvasOrientation reacts to orientation: when the screen turns under an open
 * banner and more-games panel, and when the component itself sets the device orientation on enable
 * and disable. Time passes only through EngineLoop.Frame, so delays elapse as frames of given
 * lengths run. The private orientation configs are set by name through the base class's SetField.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PromotSystem.Tests
{
    public class CanvasOrientationTests : PromotTestBase
    {
        [Fact]
        public void RotatingSwapsTheCanvasAndItsObjectsAndLaysTheBannerOutAgain()
        {
            PromotSystemManagers manager = StartManager();
            manager.ShowBannerAd(new PromotBannerShowOptions(PromotBannerPosition.Top, PromotBannerType.Banner));
            manager.OpenPromotMoreGames(false);
            PromotBanner banner = Object.FindObjectOfType<PromotBanner>();
            RectTransform bannerItem = banner.GetComponentInChildren<PromotDetailFillItem>().rectTransform;
            PromotCanvasOrientation moreGames = Object.FindObjectOfType<PromotMoregames>().GetComponent<PromotCanvasOrientation>();

            Screen.orientation = ScreenOrientation.LandscapeLeft;
            // The check waits for its delay, then the event comes a frame after the swap.
            EngineLoop.Frame(1.1f);
            EngineLoop.Frame();
            EngineLoop.Frame();

            // In landscape the reference resolution is 1920 by 1080, the banner item is 768 by 90,
            // portrait-only objects are inactive and landscape ones active.
            Assert.Equal(new Vector2(1920, 1080), banner.GetComponent<CanvasScaler>().referenceResolution);
            Assert.Equal(new Vector2(768, 90), bannerItem.rect.size);
            Assert.Equal(ScreenOrientation.Landscape, moreGames.canvasOrientation);
            Assert.False(moreGames.portraitStateItems[0].activeSelf);
            Assert.True(moreGames.landscapeStateItems[0].activeSelf);
        }

        [Fact]
        public void DeviceOrientationFollowsTheTargetConfigAndGoesBackOnDisable()
        {
            // The canvas starts inactive so the configs can be set before enabling it applies
            // them.
            GameObject canvas = new GameObject("Canvas");
            canvas.SetActive(false);
            canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);
            PromotCanvasOrientation orientation = canvas.AddComponent<PromotCanvasOrientation>();
            orientation.setDeviceOrientation = true;
            SetField(orientation, "targetScreenOrientation", new ScreenOrientationConfig { orientation = ScreenOrientation.LandscapeLeft, autorotateToLandscapeLeft = true });
            SetField(orientation, "oldScreenOrientation", new ScreenOrientationConfig { orientation = ScreenOrientation.Portrait, autorotateToPortrait = true });

            canvas.SetActive(true);
            // Enabling applies the target config: its orientation, and only the autorotate flags
            // it sets.
            Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
            Assert.True(Screen.autorotateToLandscapeLeft);
            Assert.False(Screen.autorotateToPortrait);

            // Disabling puts the old config back, flags included.
            canvas.SetActive(false);
            Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
            Assert.True(Screen.autorotateToPortrait);
            Assert.False(Screen.autorotateToLandscapeLeft);

            // Autorotation that allows only landscape turns a portrait device to landscape.
            SetField(orientation, "targetScreenOrientation", new ScreenOrientationConfig { orientation = ScreenOrientation.AutoRotation, autorotateToLandscapeRight = true });
            // The screen is Portrait here from the disable above, so the switch to LandscapeLeft
            // comes from the autorotate flags.
            canvas.SetActive(true);
            Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
        }
    }
}
