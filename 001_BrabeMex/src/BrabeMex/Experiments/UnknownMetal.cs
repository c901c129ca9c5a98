/*
 * Represents a sample of one of five metals whose type sets its colour, density, hint text and
 * mass, which is density times volume. The type can come from crafting-station internal data,
 * replication strings or Photon serialization, and each path goes through ChangeType to refresh
 * the visuals. Indicator instances add their mass to the parent MassProvider and their volume to
 * the FluidContainer on enable, and remove them on disable. Touching a rigidbody tagged "scale"
 * reports the current type to the scene's UnknownMetalCompletion.
 */
using System;
using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using BrabeMex.Crafting;
using BrabeMex.Data_Providers;
using BrabeMex.Fluids;
using BrabeMex.Mass;
using BrabeMex.Misc;

namespace BrabeMex.Experiments
{
    public class UnknownMetal : MonoBehaviour, IMass, IDataProvider, IReplicatedDataReceiver, IPunObservable
    {
        [SerializeField] private MetalType currType;
        public enum MetalType
        {
            ALUMINUM, COPPER, MOLYBDENUM, LEAD, ZINC
        }

        public MetalType GetCurrType => currType;
        [SerializeField] private float volume;
        [SerializeField] private TextMeshProUGUI hint;

        [SerializeField] private bool indicator;

        private Color _color;
        private float _density;
        private float _cacheMass;
        
        private UnknownMetalCompletion completion;

        /// <summary>
        /// Looked up in the scene on first use and cached afterwards.
        /// </summary>
        private UnknownMetalCompletion Completion
        {
            get
            {
                if (completion == null)
                {
                    completion = FindFirstObjectByType<UnknownMetalCompletion>();
                }

                return completion;
            }
        }

        private void Start()
        {
            UpdateVisuals();
        }

        private void OnEnable()
        {
            // Only indicators change the parent's mass and volume, and only when all three parent
            // components exist.
            if (!indicator) return;
            var cf = GetComponentInParent<CraftingStation>(); var mp = GetComponentInParent<MassProvider>(); var fc = GetComponentInParent<FluidContainer>(); 
            if (cf != null && mp != null && fc != null)
            {
                // A type stored by the crafting station under "unknown_metal_type" overrides the
                // serialized type before the mass is taken, so the added mass matches that type.
                if (cf.GetInternalData(GetKey()) is {} o)
                {
                    ChangeType((int)o);
                }

                _cacheMass = GetMass();
                // _cacheMass records the exact amount added, so OnDisable removes the same amount
                // even if the type changes later. OGVal is increased and the new value is passed
                // to ChangeMass.
                mp.ChangeMass(mp.OGVal += _cacheMass);
                fc.AddOffset(volume);
                LabReport.Instance.AddWithTimeStamp($"Placed unknown metal ({currType}) into graduated cylinder");
            }
        }

        private void OnDisable()
        {
            if (!indicator) return;
            var mp = GetComponentInParent<MassProvider>(); var fc = GetComponentInParent<FluidContainer>(); 
            if (mp != null && fc != null)
            {
                mp.ChangeMass(mp.OGVal -= _cacheMass);
                _cacheMass = 0;
                fc.AddOffset(-volume);
                LabReport.Instance.AddWithTimeStamp($"Removed unknown metal ({currType}) from graduated cylinder");
            }
        }

        void ChangeType(int i)
        {
            currType = (MetalType)i;
            UpdateVisuals();
        }
        private void UpdateVisuals()
        {
            switch (currType)
            {
                case MetalType.ALUMINUM:
                    _color = Color.gray;
                    _density = 2.7f;
                    VXRLTranslationHandler.TranslateImmediate(hint, "exp_unknown_metal_2");
                    break;
                case MetalType.COPPER:
                    // Colour components are given in 0–255 and scaled to Unity's 0–1 range; for
                    // example 170, 85, 0 becomes about 0.67, 0.33, 0.
                    _color = new Color(170, 85, 0, 255) * (1/255.0f);
                    _density = 8.94f;
                    VXRLTranslationHandler.TranslateImmediate(hint, "exp_unknown_metal_4");
                    break;
                case MetalType.MOLYBDENUM:
                    _color = Color.gray;
                    _density = 10.22f;
                    VXRLTranslationHandler.TranslateImmediate(hint, "exp_unknown_metal_1");
                    break;
                case MetalType.LEAD:
                    _color = new Color(85, 85, 85, 255) * (1/255.0f);
                    _density = 11.35f;
                    VXRLTranslationHandler.TranslateImmediate(hint, "exp_unknown_metal_5");
                    break;
                case MetalType.ZINC:
                    _color = Color.gray;
                    _density = 7.14f;
                    VXRLTranslationHandler.TranslateImmediate(hint, "exp_unknown_metal_3");
                    break;
                default:
                    _color = Color.white;
                    _density = 0.0f;
                    VXRLTranslationHandler.TranslateImmediate(hint, "exp_unknown_metal");
                    break;
            }

            TryGetComponent(out Renderer rend);
            // The renderer gets a copy of its material, so the colour change affects only this
            // object.
            rend.material = new Material(rend.material) { color = _color };
        }
        
        public float GetMass()
        {
            // Inactive metals weigh nothing. Example: copper with a volume of 2 gives 8.94 × 2 =
            // 17.88.
            if (!gameObject.activeSelf)
            {
                return 0.0f;
            }

            return _density * volume;
        }
        
        public string GetKey()
        {
            return "unknown_metal_type";
        }

        public object GetData()
        {
            return (int)currType;
        }

        public void AcceptReplicationData(string[] data)
        {
            // Each matching name calls ChangeType, so when several names appear the last one in
            // enum order wins; for example COPPER and ZINC give ZINC.
            foreach (MetalType metalType in Enum.GetValues(typeof(MetalType)))
            {
                if (data.Contains(metalType.ToString()))
                {
                    ChangeType((int)metalType);
                }
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext((int)currType);
            }
            else if (stream.IsReading)
            {
                var type = (int)stream.ReceiveNext();
                // Indicators keep the type they got from crafting data and ignore the owner's
                // value.
                if (!indicator && (int) currType != type)
                {
                    ChangeType(type);
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only the collider's attached rigidbody is checked for the tag, so colliders without
            // a rigidbody never count.
            if (other.attachedRigidbody && other.attachedRigidbody.gameObject.IsTaggedAs("scale"))
            {
                switch (currType)
                {
                    case MetalType.ALUMINUM:
                        Completion.CompleteAluminium();
                        break;
                    case MetalType.COPPER:
                        Completion.CompleteCopper();
                        break;
                    case MetalType.MOLYBDENUM:
                        Completion.CompleteMolybdenum();
                        break;
                    case MetalType.LEAD:
                        Completion.CompleteLead();
                        break;
                    case MetalType.ZINC:
                        Completion.CompleteZinc();
                        break;
                }
            }
        }
    }
}
