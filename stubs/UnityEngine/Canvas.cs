// Stands in for UnityEngine.Canvas and RenderMode: the UI root; keeps what it is set to.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                foreach (var c in GetComponentsInParent<Canvas>()) root = c;
                return root;
            }
        }

        // Nothing is laid out or drawn here, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }
}
