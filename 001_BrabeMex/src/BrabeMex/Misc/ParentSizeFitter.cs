/*
 * Sizes a UI element to a fixed target size, shrinking it to fit its parent minus padding, and
 * reapplies this every frame in edit and play mode. The properties fetch both RectTransforms
 * lazily and cache them, and Update does nothing while either is missing.
 */
using UnityEngine;

namespace BrabeMex.Misc
{
    [ExecuteAlways]
    public class ParentSizeFitter : MonoBehaviour
    {
        [SerializeField] private Vector2 targetSize = new(80f, 80f);

        [SerializeField] private Vector2 padding = new(0f, 0f);

        private RectTransform _myRect;
        private RectTransform _parentRect;
        private Vector2 _newSize;

        private RectTransform MyRect
        {
            get
            {
                if (_myRect)
                {
                    return _myRect;
                }

                _myRect = GetComponent<RectTransform>();
                // A missing RectTransform leaves the cache null, so the lookup and warning repeat
                // on every frame.
                if (!_myRect)
                {
                    Debug.LogWarning("No rect transform on " + gameObject.name + ", this will cause lag!");
                }

                return _myRect;
            }
        }

        private RectTransform ParentRect
        {
            get
            {
                if (_parentRect)
                {
                    return _parentRect;
                }

                _parentRect = transform.parent.GetComponent<RectTransform>();
                if (!_parentRect)
                {
                    Debug.LogWarning("No rect transform on " + transform.parent.gameObject.name + ", this will cause lag!");
                }

                return _parentRect;
            }
        }

        private void Update()
        {
            if (!MyRect || !ParentRect)
            {
                return;
            }

            // An axis shrinks only when the parent is smaller than target plus padding. A parent
            // width of 60 with target 80 and padding 10 gives 50, while a width of 100 keeps 80.
            _newSize.x = ParentRect.rect.width < targetSize.x + padding.x ? ParentRect.rect.width - padding.x : targetSize.x;
            _newSize.y = ParentRect.rect.height < targetSize.y + padding.y ? ParentRect.rect.height - padding.y : targetSize.y;
            MyRect.sizeDelta = _newSize;
        }
    }
}
