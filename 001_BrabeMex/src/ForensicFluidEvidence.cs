/*
 * Data-only component holding a fluid type and a colour for that fluid.
 */
using UnityEngine;

public class ForensicFluidEvidence : MonoBehaviour
{
    public ForensicFluidType fluidType;
    public Color fluidColor;
}
