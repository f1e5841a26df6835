/*
 * Checks image downloads started by the manager. One test waits until every icon and interstitial
 * loader reaches Success, then checks how many there are and their texture sizes. The other test
 * gives the base a one-second link expiry and ages the links past it. It then expects opening more
 * games to clear the current list while keeping images already loaded.
 */
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace PromotSystem.Tests
{
    public class ImageTests : PromotTestBase
    {
        [Fact]
        public void StartDownloadsTheImagesOfTheFirstGamesOfEachKind()
        {
            PromotSystemManagers manager = StartManager();

            // RunUntilImagesLoaded gives up after five seconds of frames, so a stalled download
            // fails here rather than at the size checks below.
            Assert.True(RunUntilImagesLoaded(manager, PromotResourceType.Icon));
            Assert.True(RunUntilImagesLoaded(manager, PromotResourceType.InterstitialHouseAd));

            List<PromotResourceInfoLoader> icons = PromotResourceInfoLoaderArray.GetLoaders(ref manager.items, PromotResourceType.Icon);
            List<PromotResourceInfoLoader> interstitials = PromotResourceInfoLoaderArray.GetLoaders(ref manager.items, PromotResourceType.InterstitialHouseAd);
            Assert.Equal(2, icons.Count);
            Assert.Equal(2, interstitials.Count);
            Assert.All(icons, x => Assert.Equal(192, x.GetSprite().texture.width));
            Assert.All(interstitials, x => Assert.Equal(500, x.GetSprite().texture.height));
        }
    }

    public class ExpiredImageLinkTests : PromotTestBase
    {
        /// <summary>
        /// Passes 1 to the base, which hands it to the server as expireAfterSeconds, so the links
        /// it serves are past their limit after a second.
        /// </summary>
        public ExpiredImageLinkTests() : base(1)
        {
        }

        [Fact]
        public void ExpiredLinksResetSoftly()
        {
            PromotSystemManagers manager = StartManager();
            RunUntil(() => manager.IsPromotInterstitialReady());
            PromotResourceInfoLoader loaded = PromotResourceInfoLoaderArray.GetLoaders(ref manager.items, PromotResourceType.InterstitialHouseAd)[0];
            // The links of the first page are older than a second now.
            Thread.Sleep(2100);

            // The checks after this expect the opening to drop the current more-games panel, empty
            // the expired-link list and keep the loader loaded before.
            manager.OpenPromotMoreGames(false);
            Assert.True(RunUntil(() => Field<PromotMoregames>(manager, "currentPromotMoregames") == null));
            Assert.Empty(Field<List<PromotResourceInfoLoader>>(manager, "expiresUrlInfoLoaderList"));
            Assert.Contains(loaded, PromotResourceInfoLoaderArray.GetLoaders(ref manager.items, PromotResourceType.InterstitialHouseAd));
            // Five promoted games again shows the list was fetched anew after the reset.
            Assert.True(RunUntil(() => manager.promotGamesCount == 5));
        }
    }
}
