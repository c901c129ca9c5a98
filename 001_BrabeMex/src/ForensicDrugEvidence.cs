/*
 * Tags an object with a drug type and at Start fills powderMaterial from the object's
 * MeshRenderer, unless a material was already assigned.
 */
using UnityEngine;

public class ForensicDrugEvidence : MonoBehaviour
{
    public ForensicDrugEvidenceType drugType;
    [HideInInspector] public Material powderMaterial;

    private void Start()
    {
        if (powderMaterial == null)
        {
            if (GetComponent<MeshRenderer>())
            {
                powderMaterial = GetComponent<MeshRenderer>().material;
            }
        }
    }
}
