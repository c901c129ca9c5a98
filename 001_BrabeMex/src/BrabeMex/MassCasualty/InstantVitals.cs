/*
 * Shows a victim's vitals while a ray from raycastTransform points at them. FixedUpdate casts
 * against one layer every skipFrames physics steps. A newly hit victim fills the text fields,
 * takes the highlight and starts the audio. Looking away clears the fields, removes the highlight
 * and stops the audio. currentVictim and lastVictim track this step's hit and the previous one, so
 * a victim is inspected once until the ray leaves. Disabling the component resets all of this.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace BrabeMex.MassCasualty
{
    public class InstantVitals : MonoBehaviour
    {
        private AudioSource source;
        
        public ReferenceTag victimTag;
        
        private Victim currentVictim;
        private Victim lastVictim;

        [SerializeField] private Transform raycastTransform;
        [SerializeField] private float rayLength = 4f;
        [SerializeField] private HighlightManager highlightVitals;
        [SerializeField] private TextMeshProUGUI heartRateTMP;
        [SerializeField] private TextMeshProUGUI respiratoryRateTMP;
        [SerializeField] private TextMeshProUGUI bloodPressureTMP;
        [SerializeField] private TextMeshProUGUI cranialNerveTMP;
        [SerializeField] private TextMeshProUGUI capillaryRefillTimeTMP;
        [SerializeField] private TextMeshProUGUI bloodSugarTMP;

        public UnityEvent onHit;
        public UnityEvent onLeave;
        
        /// <summary>
        /// Mask for the single NoCollideWithPlayerOrHand layer, so only objects on that layer can
        /// be hit.
        /// </summary>
        private int victimLayerMask;

        /// <summary>
        /// The ray is cast once every skipFrames FixedUpdate calls; with 2 that is every second
        /// step. Values of 1 or less cast on every step.
        /// </summary>
        public int skipFrames = 2;
        private int currentFrame;
        
        private void Awake()
        {
            source = GetComponent<AudioSource>();
            victimLayerMask = LayerMask.GetMask("NoCollideWithPlayerOrHand");

            ClearVitalsCanvasValues();
        }

        private void OnEnable()
        {
            
        }

        private void OnDisable()
        {
            // Stopping the sound and dropping the highlight keeps nothing lingering while
            // disabled. Nulling both victims makes the first hit after re-enabling count as new.
            source.Stop();
            if (currentVictim != null)
            {
                highlightVitals.Remove(currentVictim.gameObject);
            }
            ClearVitalsCanvasValues();
            currentVictim = null;
            lastVictim = null;
        }

        private void Start()
        {
            ClearVitalsCanvasValues();
        }

        private void FixedUpdate()
        {
            if (++currentFrame < skipFrames) return;
            currentFrame = 0;
            
            if (!Physics.Raycast(raycastTransform.position, raycastTransform.forward, out RaycastHit hit, rayLength,
                victimLayerMask, QueryTriggerInteraction.Ignore))
            {
                // Nothing was hit. Release does nothing unless a victim was tracked on the
                // previous step.
                Release();
            }
            else if (!hit.collider.TryGetComponent<Victim>(out currentVictim))
            {
                // Hit something that is not a Victim. TryGetComponent has already set
                // currentVictim to null, so the assignment below also clears lastVictim.
                if (lastVictim != null)
                {
                    Release();
                }
            }
            // only inspect new victims to avoid excess inspections
            else if (currentVictim != lastVictim)
            {
                // Moving straight from one victim to another goes through Hit, which removes the
                // previous victim's highlight.
                Hit();
            }

            // Stored after every cast so the next step can tell a new victim from the same one.
            lastVictim = currentVictim;
        }
        
        /// <summary>
        /// Each line is green when the matching stability check on the victim's status passes and
        /// red otherwise. For example, a stable pulse of 80 reads "&lt;color=green&gt;80 BPM".
        /// </summary>
        private void SetVitalsCanvasValues()
        {
            Vitals cur = currentVictim.Status.vitals;

            // Heart Rate
            heartRateTMP.text = string.Format("<color={0}>{1} BPM",
                currentVictim.Status.IsPulseStable ? "green" : "red", cur.pulse);
            
            // Respiratory Rate
            respiratoryRateTMP.text = string.Format("<color={0}>{1} BPM",
                currentVictim.Status.IsRespiratoryRateStable ? "green" : "red", cur.respiratoryRate);

            // Blood Pressure
            bloodPressureTMP.text = string.Format("<color={0}>{1}/{2} mmHg",
                currentVictim.Status.IsBloodPressureStable ? "green" : "red", cur.bloodPressureOver, currentVictim.Status.vitals.bloodPressureUnder);

            // Cranial Nerves
            cranialNerveTMP.text = "<color=" + (currentVictim.Status.AreCranialNervesStable ? "green" : "red") + ">Normal";

            // Capillary Refill Time
            capillaryRefillTimeTMP.text = cur.radialPulseDetectionTimeUnderTwoSeconds ? "<color=green>Yes" : "<color=red>No";

            // Random Blood Sugar
            bloodSugarTMP.text = string.Format("<color={0}>{1} mmol/l",
                currentVictim.Status.IsBloodSugarStable ? "green" : "red", cur.bloodSugarLevel);
        }

        /// <summary>
        /// Gray placeholder text used when no victim is targeted. It is called from Awake, Start,
        /// OnDisable and Release.
        /// </summary>
        private void ClearVitalsCanvasValues()
        {
            heartRateTMP.text = "<color=#444444>--- BPM";
            respiratoryRateTMP.text = "<color=#444444>--- BPM";
            bloodPressureTMP.text = "<color=#444444>---/-- mmHg";
            cranialNerveTMP.text = "<color=#444444>N/A";
            capillaryRefillTimeTMP.text = "<color=#444444>---";
            bloodSugarTMP.text = "<color=#444444>-- mmol/l";
        }
        
        private void Hit()
        {
            SetVitalsCanvasValues();
            // The previous victim's highlight is removed before the new one is added, so this
            // component leaves one victim highlighted.
            if(lastVictim != null)
                highlightVitals.Remove(lastVictim.gameObject);
            highlightVitals.Add(currentVictim.gameObject);
            
            source.Play();
            onHit?.Invoke();
        }

        private void Release()
        {
            // Once lastVictim is null, repeated calls leave the fields, highlight and sound alone
            // and don't raise onLeave again.
            if (lastVictim == null)
            {
                return;
            }
            
            ClearVitalsCanvasValues();
            highlightVitals.Remove(lastVictim?.gameObject);

            source.Stop();

            currentVictim = null;
            
            onLeave?.Invoke();
        }
    }
}
