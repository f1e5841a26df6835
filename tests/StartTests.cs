/*
 * Starts the manager through the base helper and checks what startup loads: the promotion flag,
 * one start event, the promoted game count, the interstitial candidates and the first page of
 * unpromoted games. A game whose flag disables promotion gets none of these, and all three show
 * calls create nothing. Private state is read through the Field helper.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace PromotSystem.Tests
{
    public class StartTests : PromotTestBase
    {
        [Fact]
        public void StartLoadsFlagPromotedListAndFirstPage()
        {
            PromotSystemManagers manager = StartManager();

            Assert.True(manager.enablePromot);
            Assert.Equal("https://play.google.com/store/apps/details?id=com.example.puzzle", manager.promotFlag.game_url);
            // Exactly one start event is expected, not one per loaded list.
            Assert.True(RunUntil(() => EventCount("/statistic/game/start") == 1));
            Assert.Equal(5, manager.promotGamesCount);
            // Interstitial candidates are the games marked so; full-screen ones start from the same list.
            List<PromotResponseBodyGameInfoAndResource> interstitials = Field<List<PromotResponseBodyGameInfoAndResource>>(manager, "promotInstitalGames");
            Assert.Equal(new[] { "Mahjong Garden", "Cats & Dogs", "Tiny Farm" }, interstitials.ConvertAll(g => g.name));
            // After the first page has loaded, the page counter reads 2 and the list holds three
            // games.
            Assert.Equal(2, Field<int>(manager, "unPromotGamesCurrentPage"));
            Assert.Equal(3, Field<List<PromotResponseBodyGameInfoAndResource>>(manager, "unPromotGames").Count);
        }

        [Fact]
        public void GameNotAllowedToPromoteLoadsAndShowsNothing()
        {
            // Set before StartManager so that startup requests the flag for a game that may not
            // promote.
            Application.bundleIdentifier = "com.example.solitaire";
            PromotSystemManagers manager = StartManager();

            manager.ShowInterstitialAds();
            manager.ShowFullScreenInterstitialAds();
            manager.ShowBannerAd();

            Assert.False(manager.enablePromot);
            Assert.Equal(0, manager.promotGamesCount);
            // The start event is still sent once with promotion disabled.
            Assert.True(RunUntil(() => EventCount("/statistic/game/start") == 1));
            Assert.Null(Object.FindObjectOfType<PromotInterstital>());
            Assert.Null(Object.FindObjectOfType<PromotFullScreenInterstital>());
            // The banner object exists but stays inactive.
            Assert.False(Field<PromotBanner>(manager, "currentPromotBannerItem").gameObject.activeSelf);
        }
    }
}
