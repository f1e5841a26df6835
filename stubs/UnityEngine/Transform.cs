// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The place of a GameObject in the hierarchy, and its scale. No positions or rotations.</summary>
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>worldPositionStays changes nothing here: there are no world positions.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == null)
            {
                // A destroyed parent counts as none.
                parent = null;
            }
            for (Transform t = parent; !ReferenceEquals(t, null); t = t.parentTransform)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("SetParent: " + name + " cannot be put under itself or one of its children");
                    return;
                }
            }
            if (ReferenceEquals(parent, parentTransform))
            {
                return;
            }
            Attach(parent);
            EngineLoop.SyncHierarchy(gameObject);
        }

        /// <summary>Finds a child by name, or by a path of names separated by "/".</summary>
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (ReferenceEquals(next, null))
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        /// <summary>Moves this transform under the parent without sending any message.</summary>
        internal void Attach(Transform parent)
        {
            if (!ReferenceEquals(parentTransform, null))
            {
                ReferenceLists.Remove(parentTransform.children, this);
            }
            parentTransform = parent;
            if (!ReferenceEquals(parent, null))
            {
                parent.children.Add(this);
            }
        }

        /// <summary>Hands parent, place among the siblings, children and scale to a replacing transform.</summary>
        internal void MoveRelationsTo(Transform replacement)
        {
            replacement.parentTransform = parentTransform;
            if (!ReferenceEquals(parentTransform, null))
            {
                int index = ReferenceLists.IndexOf(parentTransform.children, this);
                parentTransform.children[index] = replacement;
            }
            foreach (Transform child in children)
            {
                child.parentTransform = replacement;
                replacement.children.Add(child);
            }
            children.Clear();
            parentTransform = null;
            replacement.localScale = localScale;
        }

        internal virtual void CopyLayoutTo(Transform target)
        {
            target.localScale = localScale;
        }
    }

    /// <summary>
    /// A transform with a rectangle: anchors, pivot, position and size delta, and the rect they
    /// give. Nothing is laid out from it.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; } = Vector2.zero;
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>Lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get
            {
                return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            }
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta = sizeDelta - change;
                anchoredPosition = new Vector2(anchoredPosition.x + change.x * (1f - pivot.x), anchoredPosition.y + change.y * (1f - pivot.y));
            }
        }

        /// <summary>Upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get
            {
                return new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
            }
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta = sizeDelta + change;
                anchoredPosition = new Vector2(anchoredPosition.x + change.x * pivot.x, anchoredPosition.y + change.y * pivot.y);
            }
        }

        /// <summary>
        /// Size = parent rect size × (anchorMax − anchorMin) + sizeDelta (a root, or a child of a
        /// plain Transform, has the size of its sizeDelta); the position puts the pivot at 0.
        /// </summary>
        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentSize();
                float width = parentSize.x * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float height = parentSize.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-width * pivot.x, -height * pivot.y, width, height);
            }
        }

        /// <summary>Sets sizeDelta on that axis so that the rect's size there equals size.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentSize();
            Vector2 delta = sizeDelta;
            if (axis == Axis.Horizontal)
            {
                delta.x = size - parentSize.x * (anchorMax.x - anchorMin.x);
            }
            else
            {
                delta.y = size - parentSize.y * (anchorMax.y - anchorMin.y);
            }
            sizeDelta = delta;
        }

        Vector2 ParentSize()
        {
            RectTransform parentRect = parentTransform as RectTransform;
            return ReferenceEquals(parentRect, null) ? Vector2.zero : parentRect.rect.size;
        }

        internal override void CopyLayoutTo(Transform target)
        {
            base.CopyLayoutTo(target);
            RectTransform other = (RectTransform)target;
            other.anchorMin = anchorMin;
            other.anchorMax = anchorMax;
            other.pivot = pivot;
            other.anchoredPosition = anchoredPosition;
            other.sizeDelta = sizeDelta;
        }
    }
}
