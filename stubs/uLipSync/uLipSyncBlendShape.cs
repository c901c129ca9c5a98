// Stands in for uLipSync.uLipSyncBlendShape: the phoneme-to-blend-shape table and its settings; it applies nothing: no mesh is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace uLipSync
{
    public partial class uLipSyncBlendShape : MonoBehaviour
    {
        [System.Serializable]
        public class BlendShapeInfo
        {
            public string phoneme;
            public int index = -1;
            public float maxWeight = 1f;
        }

        public List<BlendShapeInfo> blendShapes = new List<BlendShapeInfo>();
        public float maxBlendShapeValue = 100f;
        public float minVolume = -2.5f;
        public float maxVolume = -1.5f;
        public float smoothness = 0.05f;
        public bool usePhonemeBlend;
        public UpdateMethod updateMethod = UpdateMethod.LateUpdate;

        public void OnLipSyncUpdate(LipSyncInfo info) { }

    }
}
