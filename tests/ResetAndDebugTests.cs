/*
 * Checks the two ways of restarting the manager and the debug switch. Init(false) keeps loaded
 * image loaders and sends no second start event. Init() drops them and sends the start event
 * again.
 */
using UnityEngine;
using Xunit;

namespace PromotSystem.Tests
{
    public class ResetAndDebugTests : PromotTestBase
    {
        [Fact]
        public void SoftResetKeepsLoadedImagesAndFullResetStartsOver()
        {
            PromotSystemManagers manager = StartManager();
            Assert.True(RunUntilImagesLoaded(manager, PromotResourceType.InterstitialHouseAd));
            manager.ShowInterstitialAds();
            // Held by reference: the Contains and DoesNotContain checks below compare this same
            // loader object.
            PromotResourceInfoLoader loaded = manager.items.Find(x => x.resourceType == PromotResourceType.InterstitialHouseAd).loaders[0];
            Assert.Equal(PromotResourceInfoLoaderState.Success, loaded.state);

            manager.Init(false);
            Assert.Equal(0, manager.promotGamesCount);
            // One frame lets the reset remove the shown interstitial before the Null check.
            EngineLoop.Frame();
            Assert.Null(Object.FindObjectOfType<PromotInterstital>());
            Assert.True(RunUntil(() => manager.promotGamesCount == 5));
            Assert.Contains(loaded, manager.items.Find(x => x.resourceType == PromotResourceType.InterstitialHouseAd).loaders);
            Assert.Equal(1, EventCount("/statistic/game/start"));

            manager.Init();
            // After a full reset the InterstitialHouseAd group may be gone, so a missing group
            // counts as an empty loader list.
            Assert.DoesNotContain(loaded, manager.items.Find(x => x.resourceType == PromotResourceType.InterstitialHouseAd)?.loaders ?? new System.Collections.Generic.List<PromotResourceInfoLoader>());
            Assert.True(RunUntil(() => EventCount("/statistic/game/start") == 2 && manager.promotGamesCount == 5));
        }

        [Fact]
        public void SetDebugTurnsTheDebugLogOnAndOff()
        {
            PromotSystemManagers.SetDebug(true);
            Assert.True(PromotDebug.showDebugLog);
            PromotSystemManagers.SetDebug(false);
            Assert.False(PromotDebug.showDebugLog);
        }
    }
}
