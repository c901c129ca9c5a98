/*
 * Holds a set of materials, optionally gives them random colors in Awake, and hands out a random
 * one.
 */
using UnityEngine;

namespace ValriFen.Participle.Examples
{
    public class MaterialVat : MonoBehaviour
    {
        public Material[] vatMaterials;
        public bool setColorsAtStart;

        public void Awake()
        {
            if (setColorsAtStart == true)
            {
                foreach (Material mat in vatMaterials)
                {
                    // This changes the Material objects themselves, so every renderer using them
                    // shows the new colors.
                    mat.SetColor("_TintColor", Random.ColorHSV());

                    if (mat.HasProperty("_SecondColor") == true)
                    {
                        Color newColor = Random.ColorHSV();
                        mat.SetColor("_SecondColor", newColor);
                    }
                }
            }
        }

        public Material GetRandom()
        {
            // Integer Range excludes the maximum, so any index from 0 to Length-1 can be picked;
            // an empty array makes the indexing throw.
            int random = Random.Range(0, vatMaterials.Length);

            return vatMaterials[random];
        }
    }
}
