using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PromotSystem.Tests
{
    public class MoreGamesTests : PromotTestBase
    {
        [Fact]
        public void MoreGamesFillsBothListsAndPagesToTheEnd()
        {
            PromotSystemManagers manager = StartManager();

            Assert.True(manager.OpenPromotMoreGames(false));
            EngineLoop.Frame();
            PromotScrollList promoted = Object.FindObjectOfType<PromotScrollList_PromotGames>();
            PromotScrollList others = Object.FindObjectOfType<PromotScrollList_UnPromotGames>();
            Assert.Equal(5, promoted.infos.Count);
            // Five cells of 240 with spacing 20 and padding 20 + 20.
            Assert.Equal(1320, promoted.scrollRect.content.rect.width);
            Assert.Equal(3, others.infos.Count);
            Assert.True(others.dragToLoadMoreContentFlags[0].activeSelf);

            others.LoadNextPage();
            Assert.True(RunUntil(() => others.infos.Count == 6));
            // The last page is short: the service has eight other games.
            others.LoadNextPage();
            Assert.True(RunUntil(() => others.infos.Count == 8));
            Assert.True(manager.HasReachUnPromotListEnd());
            Assert.False(others.hasLoadAllContent);
            others.LoadNextPage();
            Assert.True(others.hasLoadAllContent);
            Assert.True(others.hasLoadAllContentFlags[0].activeSelf);
            Assert.False(others.dragToLoadMoreContentFlags[0].activeSelf);
            Assert.Equal(8, others.infos.Count);
            Assert.Equal(new[] { "Classic Solitaire", "Word Search", "Chess Master" }, others.infos.GetRange(0, 3).ConvertAll(g => g.name));
            // Three columns of 300 fit in 1000, so three rows of 400 with spacing 20 and padding 20 + 20.
            Assert.Equal(1280, others.scrollRect.content.rect.height);
            Assert.True(RunUntil(() => others.items[7].image.sprite != null));

            Scrollbar bar = others.scrollRect.verticalScrollbar;
            others.ScrollToEnd();
            EngineLoop.Frame(0.6f);
            Assert.Equal(1, bar.value);
            Assert.Equal(1200f / 1280f, bar.size, 3);
            others.ScrollPageOffset(-1);
            EngineLoop.Frame(0.6f);
            Assert.Equal(0, bar.value);
            others.ScrollToStart();
            others.ScrollToEnd();
            EngineLoop.Frame(0.6f);
            Assert.Equal(1, bar.value);

            // Starting the list over takes the first page again, and loading can go on.
            others.Init();
            Assert.Equal(3, others.infos.Count);
            Assert.False(others.hasLoadAllContent);
            Assert.True(others.dragToLoadMoreContentFlags[0].activeSelf);
            // An empty list hides every card and shows the empty marker.
            others.SetInfos(new List<PromotResponseBodyGameInfoAndResource>());
            Assert.True(others.items.TrueForAll(item => !item.gameObject.activeSelf));
            Assert.True(others.emptyItemFlags[0].activeSelf);
        }

        [Fact]
        public void PromotedGamesComeWhenNoOtherGameIsLeftToReplaceAnInstalledOne()
        {
            PromotSystemManagers manager = StartManager();
            AndroidJavaObject.installedPackages.Add("com.example.mahjong");
            manager.Init(false);
            // The service has eight other games in pages of three, so page 4 comes back empty.
            SetField(manager, "unPromotGamesCurrentPage", 4);

            manager.OpenPromotMoreGames(false);
            PromotScrollList promoted = null;
            Assert.True(RunUntil(() => (promoted = Object.FindObjectOfType<PromotScrollList_PromotGames>()) != null && promoted.infos.Count == 4));
            Assert.True(manager.HasReachUnPromotListEnd());
        }
    }
}
