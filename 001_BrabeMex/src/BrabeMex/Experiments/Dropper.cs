/*
 * A pipette that draws from a container holding exactly one fluid and releases the fluid drop by
 * drop into fillable containers. Drawing sets currentML to maxML, copies the fluid's material onto
 * the liquid mesh and the drop particles, and adds the filled_pipette and reagent tags. Each Drop
 * lowers currentML, and at zero it clears the reagent and the tags. Drops go out as the
 * dropper_drop telegram so that every client runs Drop. The reagent name is published under the
 * key reagent.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Crafting;
using BrabeMex.Data_Providers;
using BrabeMex.Fluids;

namespace BrabeMex.Experiments
{
    public class Dropper : Activatable, IDataProvider
    {
        [Header("Dropper")]
        [SerializeField]
        private MeshRenderer fluid;
        [SerializeField]
        private ParticleSystem drops;
        [SerializeField]
        private AudioClip dripSound;
        public int maxML = 1;
        
        private string _reagent;
        private ParticleSystemRenderer _dropRender;
        
        private bool _taken;
        private int currentML;
        
        public override void LazyRegister()
        {
            base.LazyRegister();
            Telegram.Register("dropper_drop", photonView, new System.Action(Drop));
        }

        protected override void Start()
        {
            base.Start();

            fluid.gameObject.SetActive(false);
            _dropRender = drops.GetComponent<ParticleSystemRenderer>();
            currentML = 0;
        }

        protected override void Activate(bool activateKinematic)
        {
            // An empty or full dropper resets _taken. A drop is then broadcast below only if a
            // reagent is held and nothing set _taken again during the base activation.
            if (currentML < 1 || currentML == maxML)
                _taken = false;
            
            base.Activate(activateKinematic);
            
            Debug.Log($"r is null = {_reagent == null} ... t = {_taken}");
            
            if (_reagent != null && !_taken)
                photonView.SendTelegram("dropper_drop", RpcTarget.All);
        }

        public override void CleanData()
        {
            Tags.RemoveTag("filled_pipette");
            // Drop calls this before it nulls _reagent, so the reagent's tag name is still there
            // to remove.
            Tags.RemoveTag(_reagent);
            base.CleanData();
        }

        private void Drop()
        {
            currentML--;

            // With maxML 3, the first two drops leave 2 and then 1 and keep the tags; the third
            // reaches 0 and empties the dropper.
            if (currentML < 1)
            {
                fluid.gameObject.SetActive(false);
                drops.Play();
                CleanData();
                _reagent = null;
            }
            else
            {
                Tags.AddTag("filled_pipette");
                Tags.AddTag(_reagent);
            }

            drops.Play();
            Misc.LazySoundSystem.PlaySound(dripSound, "default", transform.position);
        }
        
        protected override IActivationReceiver DoActivate(GameObject target)
        {
            _taken = false;

            if (_reagent != null)
            {
                // One unit is added only when the target accepts filling, is not an infinite
                // source, takes dropper fluid and is not full.
                if ((bool)target && target.TryGetComponent(out FluidContainer fluidContainer) &&
                    fluidContainer.GetFillingEnabled && !fluidContainer.infiniteSource &&
                    fluidContainer.fillWithDropper && !fluidContainer.IsFull())
                    fluidContainer.AddFluid(_reagent, 1);
                
                return base.DoActivate(target);
            }

            // Drawing needs a container that allows emptying and holds exactly one fluid, so the
            // reagent taken is unambiguous.
            if (target == null || !target.TryGetComponent(out FluidContainer f) ||
                !f.GetEmptyingEnabled || f.Fluids.Count != 1)
                return null;

            base.DoActivate(target);

            foreach (IDataProvider data_Provider in target.GetComponents<IDataProvider>())
            {
                if (data_Provider.GetKey() == "reagent")
                {
                    string reagentString = (string)data_Provider.GetData();
                    Material mat = FluidManager.Instance.GetFluid(reagentString).GetMaterial();
                    
                    _dropRender.material = mat;
                    fluid.material = mat;
                    fluid.gameObject.SetActive(true);
                    
                    // _taken marks that this activation drew fluid, which keeps Activate from
                    // broadcasting a drop for the same activation.
                    _taken = true;
                    currentML = maxML;
                    _reagent = reagentString;

                    if (!string.IsNullOrEmpty(_reagent))
                    {
                        Tags.AddTag("filled_pipette");
                        Tags.AddTag(_reagent);
                    }
                }
            }

            if (!_taken) return null;
            f.AddFluid(_reagent, -1);
            f.RoundOff(_reagent, 0);
            Misc.LazySoundSystem.PlaySound(dripSound, "default", transform.position);
            return null;
        }

        public string GetKey() { return "reagent"; }

        public object GetData() { return _reagent; }
    }
}
