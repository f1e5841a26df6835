/*
 * Drives both interstitial kinds through the manager. Each test waits for a ready check, shows the
 * ad and inspects the PromotDetailFillItem found under it. The second test sets the interstitial
 * resource types before StartManager, so the ordinary interstitial stays unready and only the
 * full-screen one becomes ready.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PromotSystem.Tests
{
    public class InterstitialTests : PromotTestBase
    {
        [Fact]
        public void InterstitialShowsAnInterstitialGameAndItsCloseButtonHidesIt()
        {
            PromotSystemManagers manager = StartManager();
            Assert.True(RunUntil(() => manager.IsPromotInterstitialReady()));

            manager.ShowInterstitialAds();
            PromotInterstital interstitial = Object.FindObjectOfType<PromotInterstital>();
            PromotDetailFillItem item = interstitial.GetComponentInChildren<PromotDetailFillItem>();
            Assert.True(item.gameInfo.interstitial);
            // Here the sprite arrives after showing, so frames run until it is set; the
            // full-screen test instead expects it set at once.
            Assert.True(RunUntil(() => item.image.sprite != null));
            Assert.Equal(new Vector2(600, 500), item.image.sprite.rect.size);

            // Invoking onClick runs the button's listeners directly, with no pointer event needed.
            interstitial.transform.Find("Close").GetComponent<Button>().onClick.Invoke();
            Assert.False(interstitial.gameObject.activeSelf);
        }

        [Fact]
        public void FullScreenInterstitialShowsOnceItsImageIsLoaded()
        {
            // Interstitials here need a type that the list does not ask for, so only the
            // full-screen list keeps its candidates.
            Object.Instantiate(Resources.Load<GameObject>("PromotSystemManagers"));
            // The prefab is placed first so Instance() returns a manager to change; StartManager
            // then finds and reuses that same one.
            SetField(PromotSystemManagers.Instance(), "promotInstitalResourceTypes", new[] { PromotResourceType.RectangleHouseAd });
            PromotSystemManagers manager = StartManager();
            Assert.False(manager.IsPromotInterstitialReady());
            // The first ask starts the full-screen images loading.
            Assert.True(RunUntil(() => manager.IsPromotFullScreenInterstitialReady()));

            manager.ShowFullScreenInterstitialAds();
            PromotFullScreenInterstital interstitial = Object.FindObjectOfType<PromotFullScreenInterstital>();
            PromotDetailFillItem item = interstitial.GetComponentInChildren<PromotDetailFillItem>();
            Assert.True(item.gameInfo.interstitial);
            Assert.NotNull(item.gameInfo.GetResource(PromotResourceType.FullScreenHouseAd));
            Assert.NotNull(item.image.sprite);
            Assert.Equal(new Vector2(720, 1280), item.image.sprite.rect.size);
        }
    }
}
