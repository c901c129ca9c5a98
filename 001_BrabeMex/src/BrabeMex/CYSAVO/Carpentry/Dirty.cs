/*
 * Fades a dirt layer as it is cleaned. Each Clean call lowers a 0–1 dirt amount, maps it onto the
 * alpha of the renderer's last material, and raises one of three events depending on where the
 * amount lands. OnEnable resets the amount to initialDirtyValue and reapplies the alpha, and it
 * relies on Awake having already cached that material.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class Dirty : MonoBehaviour
    {
        [SerializeField] private MeshRenderer renderer;
        [SerializeField] private float dirtyAmount = 1f;
        [SerializeField] private float cleanedThreshold = 0.0125f;

        public UnityEvent onCleaned;
        public UnityEvent onMadeDirty;
        public UnityEvent<float> onClean;

        public float initialDirtyValue = 1f;

        private bool isCleaned = false;
        private Material dirtyMat;
        private float cleanAlpha;

        private void Awake()
        {
            Material[] mats = renderer.materials;
            // The dirt layer is taken to be the last entry in the renderer's material array.
            dirtyMat = mats[mats.Length - 1];
            cleanAlpha = 215f / 255f;
        }

        public void Clean(float amount)
        {
            if (isCleaned) return;
            dirtyAmount = Mathf.Clamp01(dirtyAmount - amount);
            // Alpha runs linearly from 215/255 (about 0.843) at amount 0 to 1 at amount 1, so an
            // amount of 0.5 gives about 0.922.
            float alpha = Mathf.Lerp(cleanAlpha, 1, dirtyAmount);
            Color color = dirtyMat.color;
            color.a = alpha;
            dirtyMat.color = color;
            // With the default threshold of 0.0125, an amount of 0.0125 or less marks the object
            // cleaned and blocks later calls. An amount up to 0.9875 raises onMadeDirty, and
            // anything above that raises onClean with the amount.
            if (dirtyAmount <= cleanedThreshold)
            {
                isCleaned = true;
                onCleaned?.Invoke();
            }
            else if (dirtyAmount <= 1 - cleanedThreshold)
            {
                onMadeDirty?.Invoke();
            }
            else
            {
                onClean?.Invoke(dirtyAmount);
            }
        }

        private void OnEnable()
        {
            isCleaned = false;
            dirtyAmount = initialDirtyValue;
            float alpha = Mathf.Lerp(cleanAlpha, 1, dirtyAmount);
            Color color = dirtyMat.color;
            color.a = alpha;
            dirtyMat.color = color;
        }
    }
}
