using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace PromotSystem.Tests
{
    public class InstalledGamesTests : PromotTestBase
    {
        List<string> PromotedNames(PromotSystemManagers manager)
        {
            return Field<List<PromotResponseBodyGameInfoAndResource>>(manager, "promotGames").ConvertAll(g => g.name);
        }

        [Fact]
        public void InstalledGamesAreReplacedAndASceneChangeDropsNewOnes()
        {
            AndroidJavaObject.installedPackages.UnionWith(new[] { "com.example.mahjong", "com.catnap.bubbles" });
            PromotSystemManagers manager = StartManager();

            // The first two games of the first page stand in for the two installed ones, with the
            // promoted resource types fetched for them.
            Assert.True(RunUntil(() => manager.promotGamesCount == 5));
            Assert.Equal(new[] { "Sudoku Daily", "Cats & Dogs", "Tiny Farm", "Classic Solitaire", "Word Search" }, PromotedNames(manager));
            Assert.NotNull(Field<List<PromotResponseBodyGameInfoAndResource>>(manager, "promotGames")[4].GetResource(PromotResourceType.FullScreenHouseAd));
            Assert.Single(Field<List<PromotResponseBodyGameInfoAndResource>>(manager, "unPromotGames"));

            AndroidJavaObject.installedPackages.Add("com.example.sudoku");
            Application.LoadLevel("Level2");
            EngineLoop.Frame();
            Assert.Equal(new[] { "Cats & Dogs", "Tiny Farm", "Classic Solitaire", "Word Search" }, PromotedNames(manager));
        }

        [Fact]
        public void ReplacementWithoutThePromotedResourcesGoesBackToTheOtherGames()
        {
            // Every other game but the two with icons only is installed, so the installed promoted
            // game can only be paired with one of those.
            AndroidJavaObject.installedPackages.UnionWith(new[] { "com.example.mahjong", "com.example.solitaire", "com.example.wordsearch",
                "com.example.chess", "com.catnap.racing", "com.catnap.fishing", "com.riverstone.runner" });
            PromotSystemManagers manager = StartManager();

            manager.OpenPromotMoreGames(false);
            PromotScrollList_UnPromotGames others = null;
            Assert.True(RunUntil(() => (others = Object.FindObjectOfType<PromotScrollList_UnPromotGames>()) != null && others.infos.Count == 2));
            Assert.Equal(new[] { "Block Builder", "Tower Defense Zero" }, others.infos.ConvertAll(g => g.name));
            Assert.Equal(4, manager.promotGamesCount);
        }

        [Fact]
        public void EmptiedListResetsSoftly()
        {
            PromotSystemManagers manager = StartManager();

            AndroidJavaObject.installedPackages.UnionWith(new[] { "com.example.mahjong", "com.example.sudoku", "com.catnap.catsanddogs",
                "com.catnap.bubbles", "com.catnap.farm" });
            Application.LoadLevel("Level2");
            EngineLoop.Frame();

            // The soft reset asks for the list again, and page one replaces what it can.
            Assert.True(RunUntil(() => manager.promotGamesCount == 3));
            Assert.Equal(new[] { "Classic Solitaire", "Word Search", "Chess Master" }, PromotedNames(manager));
            Assert.Equal(1, EventCount("/statistic/game/start"));
        }
    }
}
