/*
 * Aims the sibling LookAtIK at the main camera. If a BRATAREL.SetLookAtIKBones component is
 * present, this goes through its LookTarget once that exists; otherwise it goes through the
 * solver's own target.
 */
using System.Collections;
using RootMotion.FinalIK;
using UnityEngine;

[RequireComponent(typeof(LookAtIK))]
public class SetLookAtIKTargetToCamera : MonoBehaviour
{
    LookAtIK ik;

    void OnEnable()
    {
        // Started on every enable, so each re-enable repeats the wait and reassigns the camera.
        StartCoroutine(InitRoutine());
    }

    private IEnumerator InitRoutine()
    {
        if (ik == null)
            ik = GetComponent<LookAtIK>();

        var setLookAtIKBones = GetComponent<BRATAREL.SetLookAtIKBones>();
        if (setLookAtIKBones != null)
        {
            Debug.Log("Waiting for target to be created...");
            // Wait until LookTarget is created
            yield return new WaitUntil(() => setLookAtIKBones.LookTarget != null);
            Debug.Log("...and it was created!");
            setLookAtIKBones.LookTarget.Target = Camera.main.transform;
        }
        else
            ik.solver.target = Camera.main.transform;
    }

    public void SetWeight(float weight)
    {
        ik.solver.SetLookAtWeight(weight);
    }
}
