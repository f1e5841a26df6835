/*
 * Checks that the store openers record market URLs for the publisher search and for the game's own
 * page.
 */
using UnityEngine;
using Xunit;

namespace PromotSystem.Tests
{
    public class StorePageTests : PromotTestBase
    {
        [Fact]
        public void PublisherAndOwnGamePagesOpenInTheStore()
        {
            PromotSystemManagers manager = StartManager();

            // With true, no PromotMoregames panel is created; the publisher search opens instead.
            Assert.True(manager.OpenPromotMoreGames(true));
            Assert.Equal("market://search?q=pub:PuzzleWorks", Application.lastOpenedURL);
            Assert.Null(Object.FindObjectOfType<PromotMoregames>());

            Assert.True(manager.OpenGameMarketPage());
            Assert.Equal("market://details?id=com.example.puzzle", Application.lastOpenedURL);
        }
    }
}
