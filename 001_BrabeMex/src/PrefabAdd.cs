/*
 * Puts a copy of a prefab under each listed parent, at the parent's origin.
 */
using UnityEngine;

public class PrefabAdd : MonoBehaviour
{
    [SerializeField]
    private GameObject[] Parents;

    [SerializeField]
    private GameObject Prefab;

    [SerializeField]
    private Vector3 RotationOffset;

    public void BuildObject()
    {
        foreach (GameObject parent in Parents)
        {
            GameObject instance = Instantiate(
                Prefab,
                Vector3.zero,
                Quaternion.identity
            );
            
            instance.transform.parent = parent.transform;
            instance.transform.localPosition = Vector3.zero;

            Quaternion offRotation = Quaternion.Euler(RotationOffset);
            // Setting the parent keeps the identity world rotation, so the result is the offset in
            // world space, whatever the parent's rotation.
            instance.transform.localRotation *= offRotation;
        }
    }
}
