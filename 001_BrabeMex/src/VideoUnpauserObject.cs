/*
 * When enabled, sets the sequencer's StartAgainWhenThisConditionIsTrue flag, then deactivates its
 * own GameObject after half a second so it can be enabled again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VideoUnpauserObject : MonoBehaviour
{
    [SerializeField]
    private HologramVideoSequencer VideoSequence;

    private void OnEnable()
    {
        VideoSequence.StartAgainWhenThisConditionIsTrue = true;

        StartCoroutine(Stop());
    }

    IEnumerator Stop()
    {
        yield return new WaitForSeconds(0.5f);
        this.gameObject.SetActive(false);
    }
}
