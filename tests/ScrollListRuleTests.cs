/*
 * Checks PromotScrollList sizing and appending. BuildList makes a scroll area, content and a
 * stretched item parent with a horizontal, vertical or grid layout group, plus a cell preset and
 * blank entries. CaculateScrollContentSize is then checked against sizes worked out from cell
 * size, spacing and padding. AddInfos is checked on the list of other games after its first page
 * of three arrives, with maxCountLimit set for each case.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PromotSystem.Tests
{
    public class ScrollListRuleTests : PromotTestBase
    {
        /// <summary>
        /// A list built by hand: a 330 × 200 scroll area, a 440 × 250 content, an item parent
        /// stretched over the content, cells of 100 × 80, spacing 10, padding 10/10 and 20/20.
        /// </summary>
        static PromotScrollList BuildList(string layout, int count, bool limitMinShowAreaSize)
        {
            GameObject area = new GameObject("List");
            // 330 wide and 200 high is the area that limitMinShowAreaSize raises a short content
            // to.
            area.AddComponent<RectTransform>().sizeDelta = new Vector2(330, 200);
            ScrollRect scrollRect = area.AddComponent<ScrollRect>();
            GameObject content = new GameObject("Content");
            RectTransform contentRect = content.AddComponent<RectTransform>();
            contentRect.SetParent(area.transform);
            contentRect.sizeDelta = new Vector2(440, 250);
            scrollRect.content = contentRect;
            GameObject parent = new GameObject("Items");
            RectTransform parentRect = parent.AddComponent<RectTransform>();
            parentRect.SetParent(contentRect);
            parentRect.anchorMin = Vector2.zero;
            parentRect.anchorMax = Vector2.one;
            // Anchors from 0 to 1 with a zero sizeDelta make the parent the same size as the
            // content, which the test checks after sizing.
            parentRect.sizeDelta = Vector2.zero;

            LayoutGroup group;
            if (layout == "Horizontal" || layout == "Vertical")
            {
                HorizontalOrVerticalLayoutGroup line = layout == "Horizontal"
                    ? (HorizontalOrVerticalLayoutGroup)parent.AddComponent<HorizontalLayoutGroup>()
                    : parent.AddComponent<VerticalLayoutGroup>();
                line.spacing = 10;
                group = line;
            }
            else
            {
                GridLayoutGroup grid = parent.AddComponent<GridLayoutGroup>();
                grid.spacing = new Vector2(10, 10);
                // The scroll direction picks the grid's fixed axis: horizontal scrolling fits rows
                // from the height, and vertical fits columns from the width.
                scrollRect.horizontal = layout == "GridHorizontal";
                scrollRect.vertical = !scrollRect.horizontal;
                group = grid;
            }
            // Left plus right is 20 and top plus bottom is 40, the padding figures in each worked
            // case.
            group.padding = new RectOffset { left = 10, right = 10, top = 20, bottom = 20 };

            LayoutElement cell = new GameObject("Cell").AddComponent<LayoutElement>();
            // A cell minimum of 100 × 80 is the cell size the list works with; grids get it as
            // cellSize, which is checked below.
            cell.minWidth = 100;
            cell.minHeight = 80;

            PromotScrollList list = area.AddComponent<PromotScrollList>();
            list.scrollRect = scrollRect;
            list.itemParent = parentRect;
            list.layoutGroup = group;
            list.layoutElementPreset = cell;
            list.limitMinShowAreaSize = limitMinShowAreaSize;
            for (int i = 0; i < count; i++)
            {
                // Only the number of entries matters for sizing, so they are left empty.
                list.infos.Add(new PromotResponseBodyGameInfoAndResource());
            }
            return list;
        }

        [Theory]
        // 4 × 100 + 3 × 10 + 20 = 450 wide; the other axis is left alone.
        [InlineData("Horizontal", 4, false, 450, 250)]
        // 2 × 100 + 10 + 20 = 230, raised to the 330 of the scroll area.
        [InlineData("Horizontal", 2, true, 330, 250)]
        // 4 × 80 + 3 × 10 + 40 = 390 high.
        [InlineData("Vertical", 4, false, 440, 390)]
        // 80 + 40 = 120, raised to the 200 of the scroll area.
        [InlineData("Vertical", 1, true, 440, 200)]
        // Columns from the width: floor((440 − 20 + 10) / 110) = 3, so 5 entries need 2 rows: 2 × 80 + 10 + 40 = 210.
        [InlineData("GridVertical", 5, false, 440, 210)]
        // Rows from the height: floor((250 − 40 + 10) / 90) = 2, so 5 entries need 3 columns: 3 × 100 + 2 × 10 + 20 = 340.
        [InlineData("GridHorizontal", 5, false, 340, 250)]
        // 1 column: 100 + 20 = 120, raised to 330.
        [InlineData("GridHorizontal", 2, true, 330, 250)]
        public void ContentSizeFollowsLayoutGroup(string layout, int count, bool limitMinShowAreaSize, float width, float height)
        {
            PromotScrollList list = BuildList(layout, count, limitMinShowAreaSize);

            list.CaculateScrollContentSize();

            Assert.Equal(new Vector2(width, height), list.scrollRect.content.rect.size);
            // The item parent is stretched over the content with no margin.
            Assert.Equal(list.scrollRect.content.rect.size, list.itemParent.rect.size);
            if (list.layoutGroup is GridLayoutGroup)
            {
                Assert.Equal(new Vector2(100, 80), ((GridLayoutGroup)list.layoutGroup).cellSize);
            }
        }

        [Theory]
        // Over the limit: only the first 2 of the page are taken, and loading ends.
        [InlineData(3, 5, 5, true)]
        // Under the limit: all taken, loading goes on.
        [InlineData(2, 6, 5, false)]
        // An empty page ends loading.
        [InlineData(0, -1, 3, true)]
        public void AddInfosKeepsToTheCountLimit(int arriving, int maxCountLimit, int expectedCount, bool expectedLoadAll)
        {
            // StartManager waits for the first page, so the list holds 3 entries before the added
            // page.
            StartManager();
            PromotSystemManagers.Instance().OpenPromotMoreGames(false);
            PromotScrollList_UnPromotGames list = null;
            Assert.True(RunUntil(() =>
            {
                list = Object.FindObjectOfType<PromotScrollList_UnPromotGames>();
                return list != null && list.infos.Count == 3;
            }));
            Assert.False(list.hasLoadAllContent);
            // The empty-page case uses −1 with nothing arriving, so there the empty page alone
            // decides the outcome.
            list.maxCountLimit = maxCountLimit;
            List<PromotResponseBodyGameInfoAndResource> page = new List<PromotResponseBodyGameInfoAndResource>();
            for (int i = 0; i < arriving; i++)
            {
                page.Add(new PromotResponseBodyGameInfoAndResource { name = "New " + i });
            }

            // For example, 3 arriving with limit 5 and 3 present: only 2 fit, giving 5 and
            // hasLoadAllContent true. With 2 arriving and limit 6, the count is 5 and loading goes
            // on.
            list.AddInfos(page);

            Assert.Equal(expectedCount, list.infos.Count);
            Assert.Equal(expectedLoadAll, list.hasLoadAllContent);
            // Each entry has one active card, so the active cards match the count.
            Assert.Equal(expectedCount, list.items.FindAll(item => item.gameObject.activeSelf).Count);
            // Appended entries keep page order from index 3 on, as the same objects both in infos
            // and on each card's gameInfo.
            for (int i = 3; i < expectedCount; i++)
            {
                Assert.Same(page[i - 3], list.infos[i]);
                Assert.Same(page[i - 3], list.items[i].gameInfo);
            }
        }
    }
}
