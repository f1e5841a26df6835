using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace PromotSystem
{
    //點擊時的事件 , 是UnityEvent 可以設定Unity editor上的事件反應
    [Serializable]
    public class PromotClickEvent : UnityEvent<PromotDetailFillItem>
    {
    }
}
