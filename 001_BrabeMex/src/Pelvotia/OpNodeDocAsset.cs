/*
 * An asset that maps operation keys to translation keys for node documentation, searched in order.
 */
using UnityEngine;


namespace Pelvotia
{
    [CreateAssetMenu(fileName = "New Docs Asset", menuName = "BrabeMex/Nodes/Op Node Documentation")]
    public class OpNodeDocAsset : ScriptableObject
    {
        public OpDoc[] docs;

        public string GetTranslationKey(string operationKey)
        {
            // A null array, an empty key or a key with no match returns null. If keys are
            // duplicated, the first matching entry wins.
            if (docs == null || string.IsNullOrEmpty(operationKey)) return null;
            foreach (OpDoc doc in docs)
            {
                if (doc != null && doc.operationKey == operationKey) return doc.translationKey;
            }

            return null;
        }

        [System.Serializable]
        public class OpDoc
        {
            public string operationKey;
            public string translationKey;
        }
    }
}
