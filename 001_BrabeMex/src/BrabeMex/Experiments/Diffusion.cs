/*
 * Models diffusion as distance = speed in mm per hour divided by 3600, times elapsed tick time.
 * The result is exposed through ILength with a translation key and a truncated parameter. Each
 * tick can also scale an object's footprint and step a particle system by hand. In the perfume
 * setup, which has both particles and a box collider, a button press enables the collider and
 * restarts the tick handler, and finishing stops auto-ticking. The collider state is synced
 * through Photon. The master client sends the elapsed simulation time to each player who joins, so
 * their particles can catch up.
 */
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Length;
using BrabeMex.Misc;
using BrabeMex.Tickable;
using Tickable;

namespace BrabeMex.Experiments
{
    [RequireComponent(typeof(NetworkedTickHandler))]
    public sealed class Diffusion : MonoBehaviourPunCallbacks, ITickReceiver, ILength, IPunObservable, ILazyTelegram
    {
        [SerializeField, Tooltip("Speed of diffusion in mm/hr.\nThat is how many mm moved in 1 hour")]
        private float speedOfDiffusion;
        [SerializeField, Tooltip("Object to scale over time (if one exists)")]
        private Transform objToScale;
        [SerializeField, Tooltip("Particles to run over time (if one exists)")]
        private ParticleSystem particles;
        [SerializeField, Tooltip("Collider to enable and disable (if one exists)")]
        private BoxCollider boxCollider;
        
        public UnityEvent playbackEnded;

        private float _currentMm;
        
        private NetworkedTickHandler _tickHandler;

        #region Unity Specific Functions

        private void Start()
        {
            _tickHandler = GetComponent<NetworkedTickHandler>();
        }

        #endregion

        #region ILength

        public string GetTranslationKey()
        {
            return "exp_label_diffusion_perfume";
        }

        public string[] GetTranslationParams()
        {
            return new[] { _currentMm.GetTruncatedDecimalString() };
        }

        public float GetLength()
        {
            return _currentMm;
        }
        
        #endregion

        #region ITickReceiver

        public void OnTick(float time, float progress, float multiplier)
        {
            // With time in seconds, a speed of 36 mm/hr at 600 seconds gives 36 / 3600 × 600 = 6
            // mm.
            _currentMm = speedOfDiffusion / 3600f * time;
            
            if (objToScale)
            {
                // The footprint grows in X and Z from 0.02 at progress 0 to 0.85 at progress 1;
                // Lerp clamps progress outside that range.
                float scale = Mathf.Lerp(0.02f, 0.85f, progress);
                objToScale.localScale = new Vector3(scale, 1, scale);
            }

            if (particles)
            {
                // The system is advanced manually by frame time times the multiplier, so
                // accelerated tick time speeds the particles up too.
                particles.Simulate(Time.deltaTime * multiplier, false, false);
            }
        }

        public void OnFinished(float time, float multiplier)
        {
            playbackEnded?.Invoke();

            // Particles decide which setup this is: without them it is the potassium dish, and
            // with them it is the perfume, which also stops auto-ticking.
            if (!particles)
            {
                LabReport.Instance.AddWithTimeStamp("Diffusion of potassium completely filled petri dish");
            }
            else
            {
                LabReport.Instance.AddWithTimeStamp("Perfume dissipated");
                _tickHandler.autoTick = false;
            }
        }

        public void OnStart(float multiplier)
        {
        }

        #endregion

        #region Buttons

        public void ButtonClicked()
        {
            // Only the perfume setup, with both a collider and particles, reacts to the button.
            if (!boxCollider || !particles) return;

            // An already enabled collider means a spray is in progress, so repeated presses are
            // ignored.
            if (boxCollider.enabled)
            {
                return;
            }

            boxCollider.enabled = true;
            _tickHandler.autoTick = true;
            _tickHandler.Reset();
            // Simulating zero time with restart set clears the previous spray before Play starts a
            // new one.
            particles.Simulate(0, false, true);
            particles.Play();
            LabReport.Instance.AddWithTimeStamp("Someone sprayed perfume");
        }

        #endregion

        #region Network Code

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                bool colEnabled = boxCollider && boxCollider.enabled;
                stream.SendNext(colEnabled);
            }
            else if (stream.IsReading)
            {
                bool newState = (bool)stream.ReceiveNext();
                if (boxCollider)
                {
                    // Flipping the flag is only reached when it differs from the received value,
                    // so the result equals newState.
                    if (newState != boxCollider.enabled) boxCollider.enabled = !boxCollider.enabled;
                }
            }
        }

        public void LazyRegister()
        {
            // The telegram name must match the one used in OnPlayerEnteredRoom for the joining
            // player's SyncSimulation to run.
            Telegram.Register("sync_perfume_simulation", photonView, new System.Action<float>(SyncSimulation));
        }

        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            if (!PhotonNetwork.IsMasterClient || !particles || !boxCollider || !boxCollider.enabled) return;

            // The elapsed time is progress times lifetime; for example, 0.25 × 120 sends 30
            // seconds.
            photonView.SendTelegram("sync_perfume_simulation", newPlayer, _tickHandler.progress * _tickHandler.lifetime);
        }

        private void SyncSimulation(float time)
        {
            if (!particles) return;
            // Restart is false, so the received time is added on top of the particles' current
            // state rather than replacing it.
            particles.Simulate(time, false, false);
        }

        #endregion
    }
}
