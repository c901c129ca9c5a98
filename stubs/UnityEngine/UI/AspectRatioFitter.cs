// Stands in for UnityEngine.UI.AspectRatioFitter: sizes its RectTransform to the aspect ratio, for real.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        [SerializeField] AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] float m_AspectRatio = 1f;

        public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; UpdateRect(); } }

        RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { UpdateRect(); }

        protected override void OnEnable() { base.OnEnable(); UpdateRect(); }

        /// <summary>
        /// Runs only on enable, in the aspectRatio setter and in SetLayoutVertical; Unity's fitter
        /// also refits when its own rect changes size, which never triggers a refit here.
        /// </summary>
        void UpdateRect()
        {
            var rt = rectTransform;
            if (!IsActive() || rt == null) return;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio);
                    break;
                case AspectMode.HeightControlsWidth:
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    if (!(rt.parent is RectTransform p)) break;
                    Vector2 ps = p.rect.size;
                    Vector2 size = ps;
                    bool heightFills = (ps.y * m_AspectRatio < ps.x) == (m_AspectMode == AspectMode.FitInParent);
                    if (heightFills) size.x = ps.y * m_AspectRatio; else size.y = ps.x / m_AspectRatio;
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.anchoredPosition = Vector2.zero;
                    rt.sizeDelta = size - ps;
                    break;
            }
        }
    }
}
