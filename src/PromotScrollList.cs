/*
 * Shows a scrollable list of promotion game entries: each page of data is appended to infos, cards
 * cloned from itemPrefab are reused or created to match, then filled and reported as displayed.
 * The scroll content is then resized from the layout group and a preset cell size. SetInfos and
 * AddInfos both run FillInfos and then UpdateScrollSizeState, which toggles the empty, loading,
 * drag-to-load and all-loaded marker objects and then calls CaculateScrollContentSize. The
 * serialized request must be assigned before Init runs, because the marker update reads its
 * InRequesting flag. The scrolling helpers tween the active scrollbar's value with DOTween.
 */
using DG.Tweening;
using PromotSystem;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PromotSystem
{
    public class PromotScrollList : MonoBehaviour
    {
        /// <summary>
        /// Decides which end of the scrollbar range counts as the start: with OneToZero,
        /// ScrollToStart targets 0 and ScrollToEnd targets 1; any other value reverses this.
        /// </summary>
        public ScrollbarValueType scrollbarValueType = ScrollbarValueType.OneToZero;

        [SerializeField]
        protected GetGameInfoRequest request;


        public ScrollRect scrollRect;
        public RectTransform itemParent;
        public LayoutGroup layoutGroup;
        public PromotDetailFillItem itemPrefab;
        public bool showDebugLog;
        public bool limitMinShowAreaSize;

        //预设大小单元
        public LayoutElement layoutElementPreset;
        /// <summary>
        /// Caps how many entries infos may hold, and zero or negative means no cap. When a page
        /// would go past the cap, it is cut short and hasLoadAllContent is set.
        /// </summary>
        public int maxCountLimit = -1;
        /// <summary>
        /// Set when a page comes back empty or the cap is reached, and cleared only by SetInfos.
        /// While set, both load markers are hidden and the all-loaded markers are shown.
        /// </summary>
        public bool hasLoadAllContent;

        public List<PromotResponseBodyGameInfoAndResource> infos = new List<PromotResponseBodyGameInfoAndResource>();
        /// <summary>
        /// Cards match infos by index. The list may hold more cards than entries, and the extra
        /// cards are kept inactive.
        /// </summary>
        public List<PromotDetailFillItem> items = new List<PromotDetailFillItem>();
        public List<GameObject> emptyItemFlags = new List<GameObject>();
        public List<GameObject> hasItemsFlags = new List<GameObject>();
        public List<GameObject> loadingMoreContentFlags = new List<GameObject>();
        public List<GameObject> dragToLoadMoreContentFlags = new List<GameObject>();
        public List<GameObject> hasLoadAllContentFlags = new List<GameObject>();


        //额外单元
        public List<LayoutElement> additionElements = new List<LayoutElement>();
        /// <summary>
        /// Returns the horizontal scrollbar only when the ScrollRect does not scroll vertically.
        /// The result may be null, which the scroll helpers check.
        /// </summary>
        private Scrollbar scrollbar
        {
            get
            {
                if (!scrollRect.vertical)
                {
                    return scrollRect.horizontalScrollbar;
                }
                return scrollRect.verticalScrollbar;
            }
        }
        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so the references
        /// below are filled in automatically.
        /// </summary>
        private void Reset()
        {
            GetItems();
        }
        /// <summary>
        /// Finds the ScrollRect below this object if none is assigned, takes the first child of its
        /// content as the parent for cards, and reads that child's LayoutGroup.
        /// </summary>
        [ContextMenu("GetItems")]
        private void GetItems()
        {
            if (scrollRect == null)
            {
                scrollRect = gameObject.GetComponentInChildren<ScrollRect>();
            }
            if (scrollRect != null && scrollRect.content != null)
            {
                itemParent = scrollRect.content.GetChild(0) as RectTransform;

            }
            if (itemParent != null)
            {
                layoutGroup = itemParent.GetComponent<LayoutGroup>();
            }
        }
        private void Start()
        {
            Init();
        }

        /// <summary>
        /// Shows whatever infos already holds, hiding every card when it is empty, and refreshes
        /// markers and size. Subclasses call this first and then start their request.
        /// </summary>
        [ContextMenu("Init")]
        public virtual void Init()
        {
            FillInfos(0, -1);
            UpdateScrollSizeState();
        }

        /// <summary>
        /// The base version only refreshes markers and size; subclasses issue the next page request
        /// before calling it.
        /// </summary>
        public virtual void LoadNextPage()
        {
            UpdateScrollSizeState();
        }
        /// <summary>
        /// Shows or hides each marker list from the entry count, the request state and
        /// hasLoadAllContent, then recomputes the content size so that markers and cards fit.
        /// </summary>
        private void UpdateScrollSizeState()
        {
            PromotDetailFillItem.SetActive(emptyItemFlags, infos.Count == 0);
            PromotDetailFillItem.SetActive(hasItemsFlags, infos.Count != 0);
            // The loading marker and the drag-to-load marker are mutually exclusive, both need at
            // least one entry, and both hide once everything is loaded.
            PromotDetailFillItem.SetActive(loadingMoreContentFlags, infos.Count > 0 && request.InRequesting && !hasLoadAllContent);
            PromotDetailFillItem.SetActive(dragToLoadMoreContentFlags, infos.Count > 0 && !request.InRequesting && !hasLoadAllContent);
            PromotDetailFillItem.SetActive(hasLoadAllContentFlags, hasLoadAllContent);
            CaculateScrollContentSize();
        }
        /// <summary>
        /// Replaces the whole list: after clearing, AddInfos starts filling at index 0, so every
        /// card is refilled and reported again.
        /// </summary>
        public void SetInfos(List<PromotResponseBodyGameInfoAndResource> list)
        {
            infos.Clear();
            hasLoadAllContent = false;
            AddInfos(list);

        }
        public void AddInfos(List<PromotResponseBodyGameInfoAndResource> list)
        {
            // An empty page is treated as the end of the data; nothing is filled, cards left over
            // from entries that SetInfos cleared are hidden, and the markers and size update.
            if (list.Count == 0)
            {
                //小于请求上限  所有数据加载完毕
                hasLoadAllContent = true;
                FillInfos(infos.Count, -1);
                UpdateScrollSizeState();
                return;
            }

            // FillInfos starts at the first newly added index, so earlier cards are not refilled
            // or reported twice.
            int originalCount = infos.Count;
            // Example: with a cap of 20, 15 entries held and a page of 10, only the first 5 are
            // added and loading stops.
            if (maxCountLimit <= 0 || infos.Count + list.Count <= maxCountLimit)
            {
                infos.AddRange(list);
            }
            else
            {
                infos.AddRange(list.GetRange(0, maxCountLimit - infos.Count));
                hasLoadAllContent = true;
            }

            FillInfos(originalCount, -1);


            UpdateScrollSizeState();
        }

        /// <summary>
        /// Simple version
        /// </summary>
        private void FillInfos(int startIndex, int endIndex)
        {
            // Fills cards from startIndex through endIndex, or through the last entry when
            // endIndex is negative, after first making sure exactly infos.Count cards are active.
            // Content is filled for the whole range before any displayed event is sent, and only
            // the final card in the range is flagged as last. For example, 10 entries with
            // startIndex 6 and endIndex -1 fill cards 6 to 9 and flag card 9.
            MakeItems(ref items, itemPrefab, infos.Count);

            //填充内容
            for (int i = startIndex; i < infos.Count; i++)
            {
                if (endIndex >= 0 && i > endIndex)
                {
                    continue;
                }
                // New clones are created without a parent, so they are moved under itemParent the
                // first time they are filled.
                if (items[i].transform.parent != itemParent)
                {
                    items[i].transform.SetParent(itemParent);
                }
                // SetParent keeps the world transform, which changes local scale under a scaled
                // parent; resetting to the prefab's scale undoes that.
                items[i].transform.localScale = itemPrefab.transform.localScale;
                items[i].FillInfo(infos[i]);
            }

            //发送添加事件(上报)
            for (int i = startIndex; i < infos.Count; i++)
            {
                if (endIndex >= 0 && i > endIndex)
                {
                    continue;
                }
                bool isLast = i == infos.Count - 1 || (endIndex >= 0 && i == endIndex);
                items[i].SendDisplayedPromotEvent(isLast);
            }
        }

        /// <summary>
        /// Grows list to at least count instances of prefab and returns it. The list never shrinks;
        /// surplus entries are only deactivated, so with 5 existing entries and count 3, entries 3
        /// and 4 are hidden. The list is passed by ref so that a null list is replaced by a new one
        /// the caller sees.
        /// </summary>
        public static List<T> MakeItems<T>(ref List<T> list, T prefab, int count) where T : Component
        {
            if (list == null)
            {
                list = new List<T>();
            }
            //在创建时被销毁
            for (int i = 0; i < list.Count; i++)
            {
                // Unity objects destroyed elsewhere compare equal to null. They are dropped here,
                // and i is stepped back so the entry that slides into the freed slot is checked
                // too.
                if (list[i] == null)
                {
                    list.RemoveAt(i);
                    i--;
                }
            }
            if (list.Count < count)
            {
                // The template is activated before cloning so that every clone starts active.
                PromotDetailFillItem.SetActive(prefab.gameObject, true);
                prefab.gameObject.SetActive(true);
                for (int i = 0; i < count; i++)
                {
                    if (list.Count <= i)
                    {
                        T button = GameObject.Instantiate(prefab);
                        list.Add(button);
                    }
                }
            }
            //隐藏预设
            if (prefab.transform.parent != null)
            {
                // Reached only when the template has a parent transform; a template without a
                // parent is left active.
                prefab.gameObject.SetActive(false);
            }
            for (int i = 0; i < list.Count; i++)
            {
                // Only toggles objects whose state differs, which avoids needless enable and
                // disable callbacks.
                bool active = i < count;
                if (list[i].gameObject.activeSelf != active)
                {
                    list[i].gameObject.SetActive(active);
                }
            }
            return list;
        }

        /// <summary>
        /// Sets the content length along the layout's axis from infos.Count and the preset cell's
        /// minimum size, plus any active additional elements, optionally raised to at least the
        /// viewport size. Returns early if the ScrollRect, layout group or preset is missing; the
        /// preset falls back to the LayoutElement on itemPrefab.
        /// </summary>
        [ContextMenu("CaculateScrollContentSize")]
        public void CaculateScrollContentSize()
        {
            if (itemPrefab != null && layoutElementPreset == null)
            {
                layoutElementPreset = itemPrefab.GetComponent<LayoutElement>();
            }
            if (scrollRect == null || layoutGroup == null || layoutElementPreset == null)
            {
                return;
            }
            Vector2 scrollRectSize = scrollRect.GetComponent<RectTransform>().rect.size;
            if (layoutGroup is HorizontalLayoutGroup)
            {
                HorizontalLayoutGroup group = layoutGroup as HorizontalLayoutGroup;
                // Example: 5 entries with min width 100, spacing 10 and padding 20 give 5*100 +
                // 4*10 + 20 = 560.
                float minSize = GetMinLayoutSize(infos.Count, layoutElementPreset.minWidth, group.spacing, group.padding.left + group.padding.right);
                minSize += CaculateAdditionLayoutSize(RectTransform.Axis.Horizontal);
                if (limitMinShowAreaSize && minSize < scrollRectSize.x)
                {
                    minSize = scrollRectSize.x;
                }
                if (showDebugLog)
                {
                    PromotDebug.Log("HorizontalLayoutGroup :" + infos.Count + " target Size " + minSize + "  element Size " + layoutElementPreset.minWidth + "Space " + group.spacing + " --> " + (group.padding.left + group.padding.right), gameObject);
                }
                SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, minSize);

            }
            else if (layoutGroup is VerticalLayoutGroup)
            {
                VerticalLayoutGroup group = layoutGroup as VerticalLayoutGroup;
                float minSize = GetMinLayoutSize(infos.Count, layoutElementPreset.minHeight, group.spacing, group.padding.top + group.padding.bottom);
                minSize += CaculateAdditionLayoutSize(RectTransform.Axis.Vertical);
                if (limitMinShowAreaSize && minSize < scrollRectSize.y)
                {
                    minSize = scrollRectSize.y;
                }
                SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, minSize);

                if (showDebugLog)
                {
                    PromotDebug.Log("HorizontalLayoutGroup :" + infos.Count + " target Size " + minSize + " element Size " + layoutElementPreset.minHeight + "Space " + group.spacing + " --> " + (group.padding.left + group.padding.right), gameObject);

                }
            }
            //Grid的算法需要 动态量
            else if (layoutGroup is GridLayoutGroup)
            {
                // Grid sizing needs exactly one scroll direction: the fixed axis decides how many
                // cells fit per line, and the scrolling axis grows with the number of lines.
                if (scrollRect.horizontal == scrollRect.vertical)
                {
                    return;
                }
                GridLayoutGroup grid = layoutGroup as GridLayoutGroup;
                //预设尺寸(以内容区尺寸作为参考)
                Vector2 targetSize = itemParent.rect.size;
                // targetSize is read from itemParent before it is resized, so the fixed axis uses
                // the current container size.
                int rowOrColumnElementCount;
                if (scrollRect.horizontal)
                {
                    // Cell size is forced to the preset's minimum size so that the computed length
                    // matches what the grid lays out.
                    grid.cellSize = new Vector2(layoutElementPreset.minWidth, layoutElementPreset.minHeight);
                    rowOrColumnElementCount = GetMaxElementCount(targetSize.y, layoutElementPreset.minHeight, grid.spacing.y, grid.padding.top + grid.padding.bottom);
                    int guessCount = Mathf.CeilToInt((1f * infos.Count / rowOrColumnElementCount));
                    targetSize.x = GetMinLayoutSize(guessCount, layoutElementPreset.minWidth, grid.spacing.x, grid.padding.left + grid.padding.right);
                    targetSize.x += CaculateAdditionLayoutSize(RectTransform.Axis.Horizontal);
                    if (limitMinShowAreaSize && targetSize.x < scrollRectSize.x)
                    {
                        targetSize.x = scrollRectSize.x;
                    }
                    if (showDebugLog)
                    {
                        PromotDebug.Log("GridLayoutGroup  horizontal:" + infos.Count + " column " + rowOrColumnElementCount + " target Size " + targetSize + " element Size " + layoutElementPreset.minWidth + "Space " + grid.spacing.x + " --> " + (grid.padding.left + grid.padding.right), gameObject);
                    }
                    SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetSize.x);

                }
                else
                {
                    grid.cellSize = new Vector2(layoutElementPreset.minWidth, layoutElementPreset.minHeight);
                    // Example: width 500, min width 100, spacing 10 and padding 20 fit floor((500
                    // - 20 + 10) / 110) = 4 cells per row, so 10 entries need ceil(10 / 4) = 3
                    // rows.
                    rowOrColumnElementCount = GetMaxElementCount(targetSize.x, layoutElementPreset.minWidth, grid.spacing.x, grid.padding.left + grid.padding.right);
                    int guessCount = Mathf.CeilToInt((1f * infos.Count / rowOrColumnElementCount));

                    targetSize.y = GetMinLayoutSize(guessCount, layoutElementPreset.minHeight, grid.spacing.y, grid.padding.top + grid.padding.bottom);
                    targetSize.y += CaculateAdditionLayoutSize(RectTransform.Axis.Vertical);
                    if (limitMinShowAreaSize && targetSize.y < scrollRectSize.y)
                    {
                        targetSize.y = scrollRectSize.y;
                    }
                    if (showDebugLog)
                    {
                        PromotDebug.Log("GridLayoutGroup  vertical:" + infos.Count + " rowElementCount " + rowOrColumnElementCount + " target Size " + targetSize + " element Size " + layoutElementPreset.minHeight + "Space " + grid.spacing.y + " --> " + (grid.padding.top + grid.padding.bottom), gameObject);
                    }
                    SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, targetSize.y);

                }
            }
        }
        public void ScrollToStart()
        {
            ScrollToPosition(scrollbarValueType == ScrollbarValueType.OneToZero ? 0 : 1);
        }
        public void ScrollToEnd()
        {
            ScrollToPosition(scrollbarValueType == ScrollbarValueType.OneToZero ? 1 : 0);
        }
        public void ScrollPageOffset(int pageStep)
        {
            if (scrollbar == null)
            {
                return;
            }
            //不增加 margin
            float currentValue = scrollbar.size / (1 - scrollbar.size);
            int fix = scrollbarValueType == ScrollbarValueType.OneToZero ? 1 : -1;

            float newValue = Mathf.Clamp01(scrollbar.value + pageStep * fix * currentValue);
            ScrollToPosition(newValue);

        }
        public void ScrollToPosition(float scrollbarValue)
        {
            if (scrollbar == null)
            {
                return;
            }
            // Tweens the value over 0.5 s. SetUpdate(true) makes the tween ignore Time.timeScale,
            // so it still moves when the time scale is 0.
            DOTween.To(() => scrollbar.value, x => scrollbar.value = x, scrollbarValue, 0.5f).SetUpdate(true);
        }

        /// <summary>
        /// Resizes content using its current anchors. When cards live in a separate child, that
        /// child is stretched to fill content with zero offsets so it follows the new size.
        /// </summary>
        public void SetSizeWithCurrentAnchors(RectTransform.Axis axis, float size)
        {
            scrollRect.content.SetSizeWithCurrentAnchors(axis, size);
            if (itemParent != scrollRect.content)
            {
                itemParent.anchorMin = Vector2.zero;
                itemParent.anchorMax = Vector2.one;
                itemParent.pivot = Vector2.one * 0.5f;
                //不增加margin
                itemParent.offsetMin = Vector2.zero;
                itemParent.offsetMax = Vector2.zero;
            }
        }
        /// <summary>
        /// Sums the width or height of each additional element whose own active flag is set, and
        /// logs and skips null entries. It checks activeSelf, so an element hidden only by an
        /// inactive parent still counts.
        /// </summary>
        public float CaculateAdditionLayoutSize(RectTransform.Axis axis)
        {
            float additionVal = 0;
            for (int i = 0; i < additionElements.Count; i++)
            {
                if (additionElements[i] == null)
                {
                    PromotDebug.LogError(string.Format(gameObject.name + " additionElements[{0}] is null!", i), gameObject);
                    continue;
                }
                if (!additionElements[i].gameObject.activeSelf)
                {
                    continue;
                }
                Vector2 size = (additionElements[i].transform as RectTransform).rect.size;
                additionVal += axis == RectTransform.Axis.Horizontal ? size.x : size.y;
            }
            return additionVal;
        }
        /// <summary>
        /// Length of elementCount cells in one line: the cells, the gaps between them, and the
        /// padding.
        /// </summary>
        public static float GetMinLayoutSize(int elementCount, float elementSize, float elementSpace, float layoutPadding)
        {
            return elementCount * elementSize + elementSpace * (elementCount - 1) + layoutPadding;
        }
        /// <summary>
        /// Inverse of GetMinLayoutSize: finds the largest n with n*size + (n-1)*space + padding ≤
        /// layoutSize by adding one space to the available length and dividing by size plus space.
        /// </summary>
        public static int GetMaxElementCount(float layoutSize, float elementSize, float elementSpace, float layoutPadding)
        {
            return Mathf.FloorToInt((layoutSize - layoutPadding + elementSpace) / (elementSize + elementSpace));
        }
    }
}
