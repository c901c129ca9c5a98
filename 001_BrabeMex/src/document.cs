/*
 * Shifts its mask back once when the scene starts, using the same offset as contract.sign.
 */
using UnityEngine;

public class document : MonoBehaviour
{
    public GameObject mask;

    void Start() {
        sign();
    }

    /// <summary>
    /// Each call moves the mask again, so two calls give a -0.12 shift.
    /// </summary>
    public void sign(){
        mask.transform.localPosition = new Vector3 (mask.transform.localPosition.x, mask.transform.localPosition.y, mask.transform.localPosition.z - .06f);
    }
}
