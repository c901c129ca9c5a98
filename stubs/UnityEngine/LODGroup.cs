// Stands in for UnityEngine.LODGroup and LOD: the levels of detail it is given (each a screen height and its renderers), kept as set.
namespace UnityEngine
{
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        int forced = -1;

        public LOD[] GetLODs() { return (LOD[])lods.Clone(); }
        public void SetLODs(LOD[] scriptingLODs) { lods = (LOD[])(scriptingLODs ?? new LOD[0]).Clone(); }
        public void ForceLOD(int index) { forced = index; }
        public void RecalculateBounds() { }
    }
}
