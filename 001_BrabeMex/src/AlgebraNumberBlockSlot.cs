/*
 * Stores a chart slot's number, its owning chart and its offset UVs, all assigned by
 * AlgebraHundredChart.Init.
 */
using UnityEngine;

public class AlgebraNumberBlockSlot : MonoBehaviour
{
    public AlgebraHundredChart chart;
    public int value;
    public MeshFilter meshFilter;
    [SerializeField]
    MeshRenderer meshRenderer;
    [HideInInspector]
    public Vector2[] uvs;
    [SerializeField]
    Material realMat;
    [SerializeField]
    Material blankMat;

    public void SelectedFrom()
    {
    }
}
