/*
 * Animates two watch-glass reactions driven by the Bunsen burner from the BunsenBurnable base: a
 * magnesium strip that first glows and then fades to white, and sulfur dust that melts into
 * liquid. Each reaction keeps a progress value that grows by frame time times BurnerValue, so a
 * stronger burner advances it faster. The visuals and steam particles are derived from that value.
 * When the burner is off only the glow decays, and Photon serialization sends the three progress
 * values so receivers can rebuild the same visuals.
 */
using Photon.Pun;
using UnityEngine;

namespace BrabeMex.Experiments
{
    public class WatchGlassChemReaction : BunsenBurnable, IPunObservable
    {
        [SerializeField] private Renderer magStrip;
        [SerializeField] private Renderer magStrip2;
        [SerializeField] private Light magLight;
        
        [SerializeField] private Transform sulfDust;
        [SerializeField] private Transform sulfLiquid;

        [SerializeField] private AnimationCurve magStripGraph;
        [SerializeField] private ParticleSystem steam;
        
        /// <summary>
        /// One material is shared by both strips, so a single colour change recolours both.
        /// </summary>
        private Material _magMat;
        private Color _magColorStart;
        
        private float _valSulfur;
        private float _valMag;
        private float _valMagLight;
        
        /// <summary>
        /// Progress limits are in burner-weighted seconds; at a BurnerValue of 1 they equal real
        /// seconds.
        /// </summary>
        private const float SecondsSulfur = 45;
        private const float SecondsMag = 35;
        private const float SecondsMagLight = 5;

        private void EnsureMagStripsMaterial()
        {
            if (magStrip && magStrip.material != _magMat)
            {
                _magMat = magStrip.material;
                _magColorStart = _magMat.color;
            }
        }
        
        private void Start()
        {
            // Create an instance of the material (which will be our unique material) and then set the materials of magStrip and magStrip2 to it
            _magMat = new Material(magStrip.material);
            _magColorStart = _magMat.color;
            magStrip.material = _magMat;
            magStrip2.material = _magMat;
        }

        private void Update()
        {
            // With no burner, or a BurnerValue of 0, the glow fades by one unit per real second
            // and no reaction advances.
            if (BunsenBurner == null || BunsenBurner.BurnerValue == 0)
            {
                if (_valMagLight > 0)
                {
                    _valMagLight -= Time.deltaTime;
                    // Intensity is progress divided by 25, so the full glow at SecondsMagLight (5)
                    // is 0.2.
                    magLight.intensity = _valMagLight / 25;
                }
                else
                {
                    if (magLight.intensity > 0)
                    {
                        magLight.intensity = 0;
                    }
                }

                return;
            }
            
            // An active magnesium strip takes precedence; sulfur reacts only while the strip is
            // inactive.
            if (magStrip.gameObject.activeSelf)
            {
                if (_valMagLight < SecondsMagLight)
                {
                    _valMagLight += Time.deltaTime * BunsenBurner.BurnerValue;
                    magLight.intensity = _valMagLight / 25;
                }
                else
                {
                    // The colour stage starts only after the glow reaches 5 and stops at 35.
                    if (_valMag < SecondsMag)
                    {
                        _valMag += Time.deltaTime * BunsenBurner.BurnerValue;
                        
                        // If the strip's material has been replaced, this adopts the new material
                        // and takes its colour as the new start before lerping.
                        EnsureMagStripsMaterial();
                        // magStripGraph is evaluated at the raw progress from 0 to 35, not at a
                        // 0–1 fraction.
                        _magMat.color = Color.Lerp(_magColorStart, Color.white, magStripGraph.Evaluate(_valMag));
                        
                        if(magStrip) 
                            magStrip.material = _magMat;

                        if (magStrip2)
                            magStrip2.material = _magMat;

                        // Steam starts past half of SecondsMag (17.5) and stops past 95% (33.25).
                        // The report line is added only if steam was still playing at that point.
                        var t = _valMag / SecondsMag;
                        if (steam.isStopped && t > 0.5f)
                        {
                            steam.Play();
                        }
                        if (steam.isPlaying && t > 0.95f)
                        {
                            LabReport.Instance.AddWithTimeStamp("Magnesium chemical reaction");
                            steam.Stop();
                        }
                    }
                }
            }
            else if (sulfDust.gameObject.activeSelf)
            {
                if (_valSulfur < SecondsSulfur)
                {
                    _valSulfur += Time.deltaTime * BunsenBurner.BurnerValue;

                    var t = _valSulfur / SecondsSulfur;

                    // Example: at a _valSulfur of 9, t is 0.2, giving a dust Y scale of 0.96 and a
                    // liquid width of 0.17. Lerp clamps t, so past 45 the dust Y scale is 0.
                    sulfDust.localScale = new Vector3(0.6f, Mathf.Lerp(1.2f, 0.0f, t), 0.6f);
                    sulfDust.localPosition = Vector3.up * Mathf.Lerp(0.0026f, -0.0007f, t);

                    var t2 = Mathf.Lerp(0, 0.85f, t);
                    sulfLiquid.localScale = new Vector3(t2, 0.005f, t2);

                    if (steam.isStopped && t > 0.2f)
                    {
                        steam.Play();
                    }
                    if (steam.isPlaying && t > 0.95f)
                    {
                        steam.Stop();
                    }

                    var scale = sulfDust.localScale;
                    // The x check makes this fire once, because the whole scale is zeroed
                    // afterwards; a _valSulfur at or past 45 also keeps this branch from running
                    // again.
                    if (scale.x > 0 && scale.y <= 0)
                    {
                        sulfDust.localScale = Vector3.zero;
                        VXRLModuleCompletion.CompleteObjective(0);
                        LabReport.Instance.AddWithTimeStamp("Sulfur chemical reaction");
                    }
                }
            }
        }

        /// <summary>
        /// Values are read in the same order they are written.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(_valSulfur);
                stream.SendNext(_valMag);
                stream.SendNext(_valMagLight);
            }
            
            else if (stream.IsReading)
            {
                var syncedSulfurVal = (float)stream.ReceiveNext();
                var syncedMagVal = (float)stream.ReceiveNext();
                var syncedMagLightVal = (float)stream.ReceiveNext();

                //Sync magnesium strip strength
                if (Mathf.Abs(syncedMagVal - _valMag) > Mathf.Epsilon)
                {
                    _valMag = syncedMagVal;

                    EnsureMagStripsMaterial();
                    _magMat.color = Color.Lerp( _magColorStart, Color.white, magStripGraph.Evaluate(_valMag));
                    if(magStrip) 
                        magStrip.material = _magMat;

                    if (magStrip2)
                        magStrip2.material = _magMat;
                }

                //Sync magnesium strip light strength
                if (Mathf.Abs(syncedMagLightVal - _valMagLight) > Mathf.Epsilon)
                {
                    _valMagLight = syncedMagLightVal;
                    magLight.intensity = _valMagLight / 25;
                }
                
                //Sync sulfur values
                if (Mathf.Abs(syncedSulfurVal - _valSulfur) <= Mathf.Epsilon) return;
                _valSulfur = syncedSulfurVal;

                var t = _valSulfur / SecondsSulfur;

                sulfDust.localScale = new Vector3(0.6f, Mathf.Lerp(1.2f, 0.0f, t), 0.6f);
                sulfDust.localPosition = Vector3.up * Mathf.Lerp(0.0026f, -0.0007f, t);

                var t2 = Mathf.Lerp(0, 0.85f, t);
                sulfLiquid.localScale = new Vector3(t2, 0.005f, t2);

                if (steam.isStopped && t > 0.2f)
                {
                    steam.Play();
                }

                if (steam.isPlaying && t > 0.95f)
                {
                    steam.Stop();
                }

                var scale = sulfDust.localScale;
                if (scale.x > 0 && scale.y <= 0)
                {
                    // The objective and report line are not raised in this path; only the dust is
                    // zeroed.
                    sulfDust.localScale = Vector3.zero;
                }
            }
        }
    }
}
