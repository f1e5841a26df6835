using UnityEngine;

namespace PromotSystem
{
    /// <summary>
    /// Base of the promotion views. Each view is a prefab in Resources named after its class; it
    /// is created on first use, and its detail item is filled with a game picked by the manager.
    /// </summary>
    public class PromotItem : MonoBehaviour
    {
        [SerializeField]
        protected PromotDetailFillItem detailItem;

        protected virtual bool IsPromotInfoReady()
        {
            return false;
        }

        protected virtual PromotResponseBodyGameInfoAndResource GetPromotInfo(PromotResponseBodyGameInfoAndResource cullItem)
        {
            return null;
        }

        /// <summary>
        /// Instantiates the prefab named after T when item is null, then activates the item.
        /// </summary>
        public static void CheckAndCreate<T>(ref T item) where T : PromotItem
        {
            if (item == null)
            {
                item = GameObject.Instantiate(Resources.Load<GameObject>(typeof(T).Name)).GetComponent<T>();
            }
            PromotDetailFillItem.SetActive(item.gameObject, true);
        }

        /// <summary>
        /// Creates and shows the item; when a game is ready, the detail item shows another game
        /// than the one shown before and is reported as displayed.
        /// </summary>
        public static void Display<T>(ref T item) where T : PromotItem
        {
            CheckAndCreate(ref item);
            if (item.IsPromotInfoReady())
            {
                item.detailItem.FillInfo(item.GetPromotInfo(item.detailItem.gameInfo));
                item.detailItem.SendDisplayedPromotEvent(true);
            }
        }

        public static void Hide(PromotItem item)
        {
            if (item != null)
            {
                PromotDetailFillItem.SetActive(item.gameObject, false);
            }
        }

        //關閉按鈕
        public void Close()
        {
            Hide(this);
        }
    }
}
