// Stands in for UnityEngine.CanvasRenderer: keeps the colour and alpha that a Graphic draws with.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        Color color = Color.white;

        public bool cull { get; set; }
        public void SetAlpha(float alpha) { color.a = alpha; }
        public void SetColor(Color value) { color = value; }
        public Color GetColor() { return color; }
    }
}
