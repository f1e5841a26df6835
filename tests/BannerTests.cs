/*
 * Drives the banner ad through the test engine loop and checks where it is placed, when it is
 * visible and how locks hold it back. Each test starts a manager from the shared base, runs frames
 * until it is ready, then calls the manager's show, load, hide and destroy methods and reads the
 * PromotBanner and its fill item from the scene. The asserted sizes come from RectTransform.rect,
 * so they follow from the anchors, sizeDelta and parent sizes the banner code sets, not from any
 * rendering.
 */
using UnityEngine;
using Xunit;

namespace PromotSystem.Tests
{
    public class BannerTests : PromotTestBase
    {
        [Fact]
        public void BannerIsPlacedByTypeAndPositionThenHiddenAndDestroyed()
        {
            PromotSystemManagers manager = StartManager();
            // RunUntilImagesLoaded gives false if the icons never load in time, so the test stops
            // here instead of failing later on a missing game.
            Assert.True(RunUntilImagesLoaded(manager, PromotResourceType.Icon));

            manager.ShowBannerAd(new PromotBannerShowOptions(PromotBannerPosition.Top, PromotBannerType.Banner));
            PromotBanner banner = Object.FindObjectOfType<PromotBanner>();
            PromotDetailFillItem item = banner.GetComponentInChildren<PromotDetailFillItem>();
            string firstGame = item.gameInfo.game_id;
            Assert.True(PromotSystemManagers.IsInShowingBanner());
            // Top with Banner type: the item is 648 by 100, anchored at top centre (0.5, 1), and
            // moved down by half its height, 50, so its top edge sits on the anchor.
            Assert.Equal(new Vector2(648, 100), item.rectTransform.rect.size);
            Assert.Equal(new Vector2(0, -50), item.rectTransform.anchoredPosition);
            Assert.Equal(new Vector2(0.5f, 1), item.rectTransform.anchorMin);

            // Two games are ready, so the next show culls the one shown.
            manager.LoadBanner(new PromotBannerShowOptions(PromotBannerPosition.Botton, PromotBannerType.SmartBanner), true);
            // The same item object now holds another game; a bottom SmartBanner is 150 high and
            // moved up by half of that, 75, from a bottom-centre anchor.
            Assert.NotEqual(firstGame, item.gameInfo.game_id);
            Assert.Equal(new Vector2(1080, 150), item.rectTransform.rect.size);
            Assert.Equal(new Vector2(0, 75), item.rectTransform.anchoredPosition);
            Assert.Equal(new Vector2(0.5f, 0), item.rectTransform.anchorMin);
            // Loading does not show: the banner stays inactive and the manager reports no banner
            // showing.
            Assert.False(banner.gameObject.activeSelf);
            Assert.False(PromotSystemManagers.IsInShowingBanner());

            manager.DestroyBannerAd();
            // Destruction takes effect when the next frame runs, and banner == null then holds
            // because a destroyed object compares equal to null.
            EngineLoop.Frame();
            Assert.True(banner == null);
        }

        [Fact]
        public void LockedBannerStaysHiddenUntilTheLastLockGoes()
        {
            PromotSystemManagers manager = StartManager();
            RunUntil(() => manager.IsPromotBannerReady());
            manager.ShowBannerAd(new PromotBannerShowOptions());
            PromotBanner banner = Object.FindObjectOfType<PromotBanner>();
            GameObject dialog = new GameObject("Dialog");
            GameObject shop = new GameObject("Shop");

            Assert.True(banner.gameObject.activeSelf);
            // Locks are held per owner: with two owners, a show request while locked leaves the
            // banner hidden, and it appears only once both owners unlock.
            PromotSystemManagers.LockBanner(dialog);
            Assert.False(banner.gameObject.activeSelf);
            PromotSystemManagers.LockBanner(shop);
            manager.ShowBannerAd();
            Assert.False(banner.gameObject.activeSelf);
            Assert.False(PromotSystemManagers.IsInShowingBanner());

            PromotSystemManagers.UnLockBanner(dialog);
            Assert.False(banner.gameObject.activeSelf);
            PromotSystemManagers.UnLockBanner(shop);
            Assert.True(banner.gameObject.activeSelf);
            Assert.True(PromotSystemManagers.IsInShowingBanner());

            // A destroyed lock owner no longer holds the banner back.
            PromotSystemManagers.LockBanner(shop);
            // Destroying the owner and running a frame is enough for its lock to stop counting.
            Object.Destroy(shop);
            EngineLoop.Frame();
            manager.ShowBannerAd();
            Assert.True(banner.gameObject.activeSelf);
            Assert.True(PromotSystemManagers.IsInShowingBanner());

            PromotSystemManagers.LockBanner(dialog);
            manager.HideBannerAd();
            // After a hide, removing the last lock does not bring the banner back.
            PromotSystemManagers.UnLockBanner(dialog);
            Assert.False(banner.gameObject.activeSelf);
        }
    }
}
