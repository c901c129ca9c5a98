/*
 * Sets the alpha of the shared material's colour and sets its RGB to black. It writes only the
 * first of _MainColor, _BaseColor or _Color that the material has.
 */
using UnityEngine;

public class SetRendererAlpha : MonoBehaviour
{
    public Renderer rendererToSet;
    Color c;

    private void Start()
    {
        c = Color.black;
    }

    public void SetAlpha(float single)
    {
        Color _c = new Color(c.r, c.g, c.b, single);
        // sharedMaterial changes every renderer that uses this material, not only this one.
        if (rendererToSet.sharedMaterial.HasProperty("_MainColor"))
        {
            rendererToSet.sharedMaterial.SetColor("_MainColor", _c);
        }

        else if (rendererToSet.sharedMaterial.HasProperty("_BaseColor"))
        {
            rendererToSet.sharedMaterial.SetColor("_BaseColor", _c);
        }

        else if (rendererToSet.sharedMaterial.HasProperty("_Color"))
        {
            rendererToSet.sharedMaterial.SetColor("_Color", _c);
        }
    }
}
