/*
 * Both public footstep methods move the pooled clip to this object's position and play it.
 */
using UnityEngine;

public class OnFootstep : MonoBehaviour
{
    public AudioSourcePoolClip clip;

    public void FootStepLeft(){
        Footstep(true);
    }

    public void FootStepRight(){
        Footstep(false);
    }

    void Footstep(bool left){
          clip.positionToPlaySound = transform.position;
        clip.PlaySound();
    }
}
