/*
 * Plays a spawn effect at any object that BreakableManager reports as respawned. One shared
 * particle system is moved to the object, shown, and hidden again after its main duration, and a
 * one-shot sound plays at the same spot.
 */
using UnityEngine;
using BrabeMex.Misc;
using Photon.Pun;

namespace BrabeMex.Breakables
{
    public class BreakableItemRespawnHandler : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem particleSystemOnSpawn;
        [SerializeField]
        private AudioClip audioClipOnSpawn;

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps the static event from calling
            // this component while it is disabled.
            BreakableManager.OnRespawn += PlayRespawnEffects;
        }

        private void OnDisable()
        {
            BreakableManager.OnRespawn -= PlayRespawnEffects;
        }

        private void PlayRespawnEffects(int photonViewID)
        {
            GameObject target = PhotonNetwork.GetPhotonView(photonViewID).gameObject;

            particleSystemOnSpawn.transform.position = target.transform.position;

            EnableParticle();

            LazySoundSystem.Instance.PlayOneShot(audioClipOnSpawn, "default", target.transform.position);

            Invoke(nameof(DisableParticle), particleSystemOnSpawn.main.duration);
        }

        private void EnableParticle()
        {
            particleSystemOnSpawn.gameObject.SetActive(true);
        }

        private void DisableParticle()
        {
            particleSystemOnSpawn.gameObject.SetActive(false);
        }
    }
}
