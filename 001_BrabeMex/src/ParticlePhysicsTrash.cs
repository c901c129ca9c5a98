/*
 * Removes objects dropped into this trigger when they carry the CAN_TRASH tag and a PhotonView.
 * Only the owning client acts: Particle-tagged objects go back to the particle factory, and other
 * objects are destroyed with PhotonNetwork.Destroy. A trash_delete telegram then makes every
 * client play the effects.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

using BrabeMex.Misc;
using NaughtyAttributes;

public class ParticlePhysicsTrash : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField]
    private PhysicsParticleFactory particleFactory;

    [SerializeField]
    private ParticleSystem particles;
    [SerializeField]
    private AudioSource fizzleSound;

    public void LazyRegister()
    {
        Telegram.Register("trash_delete", photonView, PlayDeleteEffects);
    }

    private void OnTriggerEnter(Collider other)
    {
        GameObject other_go = other.attachedRigidbody.gameObject;

        if (!other_go.IsTaggedAs(BrabeMex.Misc.Tags.SpecialTags.CAN_TRASH))
            return;

        if (other_go.GetPhotonView() == null)
            return;

        // The ownership check makes exactly one client perform the deletion.
        if (other_go.GetPhotonView().IsMine)
        {
            // The Particle tag is checked on the collider's own object, while the view and
            // PhysicsParticle are taken from the rigidbody's object.
            if (other.gameObject.IsTaggedAs("Particle"))
            {
                if (other_go.GetComponent<PhysicsParticle>())
                    LabReport.Instance.AddWithTimeStamp("Disposed of a " + other_go.GetComponent<PhysicsParticle>().GetParticleDisplayName + " in the trash.");
                
                particleFactory.ReturnParticleNetworked(other_go.GetPhotonView().ViewID);
            }
            else PhotonNetwork.Destroy(other_go);

            photonView.SendTelegram("trash_delete", Photon.Pun.RpcTarget.All);
        }
    }

    /// <summary>
    /// Runs on every client through the telegram, so each writes its own lab report line; the
    /// Button attribute also lets it be triggered locally from the inspector.
    /// </summary>
    [Button]
    void PlayDeleteEffects()
    {
        LabReport.Instance.AddWithTimeStamp("An object was thrown away in the trash can");
        particles.Play();
        fizzleSound.Play();
    }
}
