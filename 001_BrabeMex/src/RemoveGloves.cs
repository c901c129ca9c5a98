/*
 * When an object tagged Player enters this trigger, calls RemoveMaterial on the referenced glove
 * checker.
 */
using UnityEngine;

public class RemoveGloves : MonoBehaviour
{
    [SerializeField]
    CheckBothGlovesEquip checkBothGlovesEquip;

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            checkBothGlovesEquip.RemoveMaterial();
        }
    }
}
