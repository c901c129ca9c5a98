/*
 * Forwards a float to the sibling LookAtIK solver's look-at weight, cached in Awake.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class SetIKWeight : MonoBehaviour
{
    LookAtIK ik;
    private void Awake()
    {
        ik = GetComponent<LookAtIK>();
    }

    public void Set(float val)
    {
        ik.solver.SetLookAtWeight(val);
    }
}
