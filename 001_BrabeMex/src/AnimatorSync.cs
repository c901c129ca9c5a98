/*
 * Mirrors layer 0 animation over Photon: the writer sends the current state's full path hash, then
 * its normalized time, and each reader reads them in that order and jumps its Animator to that
 * state and time.
 */
using Photon.Pun;
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(PhotonView))]
public class AnimatorSync : MonoBehaviourPun, IPunObservable
{
    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            var clipInfo = animator.GetCurrentAnimatorStateInfo(0);
            stream.SendNext(clipInfo.fullPathHash);
            stream.SendNext(clipInfo.normalizedTime);
        }
        else
        {
            var clipHash = (int)stream.ReceiveNext();
            var clipTime = (float)stream.ReceiveNext();
            animator.Play(clipHash, 0, clipTime);
        }
    }
}
