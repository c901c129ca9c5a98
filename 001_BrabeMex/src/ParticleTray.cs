/*
 * Detects held particles near a standard model tray, highlights the nearest free slot and, when
 * the particle is let go, snaps it into that slot on this client and on the other clients.
 * ParticleTrayManager calls UpdateProximity on a timer, and FindClosestParticle hooks
 * ParticleReleasedInsideZone onto the held particle's release delegate. The release handler sends
 * the insert over the network and then runs the local insert. Both insert paths score through
 * CanParticleScore and the per-family counters, which turn a family's plate from white to colour
 * once that family's slot total is reached.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Photon.Pun;
using UnityEngine.UI;
using TelegramSystem;
using BrabeMex.Misc;

public class ParticleTray : MonoBehaviourPun, ILazyTelegram
{
    /// <summary>
    /// These slots are searched for the nearest unoccupied one when a held particle comes close.
    /// </summary>
    [SerializeField] private ParticleTraySlot[] slots;

    private string[] tagsToUpdate = { "Snappable" };

    [SerializeField] private Vector3 boxSize = new Vector3(1.0f, 1.0f, 1.0f);
    [SerializeField] private Vector3 boxOffset = Vector3.zero;

    /// <summary>
    /// These hold the slot and particle picked by the last proximity pass. The release handler and
    /// the insert code read them, so they must stay set until the release is handled.
    /// </summary>
    private ParticleTraySlot closestSlot;
    private PhysicsParticleSnap closestParticle;
    private Transform closestParticleTransform;

    private ParticlePointsActivity pointsActivity;


    /// <summary>
    /// These hold the particle identities that have already scored in each family. CanParticleScore
    /// adds to them and RemoveParticleFromCorrectSlot takes from them, so an identity scores at
    /// most once per family while it stays recorded.
    /// </summary>
    private List<ParticleIdentity> particlesCorrectlyPlacedInQuarks = new List<ParticleIdentity>();
    private List<ParticleIdentity> particlesCorrectlyPlacedInLeptons = new List<ParticleIdentity>();
    private List<ParticleIdentity> particlesCorrectlyPlacedInGaugeBosons = new List<ParticleIdentity>();

    [Header("Audio and Extras")]
    [SerializeField] private AudioSource particleSnapAudio;
    [SerializeField] private AudioSource plateSnapAudio;
    [SerializeField] private ParticleSystem highlightParticle;

    [Header("Plates")]
    [SerializeField] private GameObject quarksWhitePlate;
    [SerializeField] private GameObject quarksColorPlate;
    [SerializeField] private GameObject leptonsWhitePlate;
    [SerializeField] private GameObject leptonsColorPlate;
    [SerializeField] private GameObject gaugeBosonsWhitePlate;
    [SerializeField] private GameObject gaugeBosonsColorPlate;
    [SerializeField] private GameObject scalarBosonsWhitePlate;
    [SerializeField] private GameObject scalarBosonsColorPlate;

    [Header("UI Elements")]
    [SerializeField] private GameObject uiParent;
    [SerializeField] private TextMeshProUGUI particleNameText;
    [SerializeField] private TextMeshProUGUI particleFamilyText;
    [SerializeField] private TextMeshProUGUI particleDescriptionText;
    [SerializeField] private Image outerBackgroundImage;
    /// <summary>
    /// These are the distances a text is pushed out by before it slides back to its resting
    /// position in ShowParticleDetails.
    /// </summary>
    private Vector3 particleNameOffset = new Vector3(3, 0, 0);
    private Vector3 particleFamilyNameOffset = new Vector3(6, 0, 0);

    [Header("UI Animation Timings")]
    [SerializeField] private float nameMoveDuration = 0.5f;
    [SerializeField] private float familyMoveDuration = 0.5f;
    [SerializeField] private float fadeInDuration = 0.2f;
    [SerializeField] private float fadeOutDuration = 0.5f;
    [SerializeField] private float fadeOutDelay = 2.5f;

    /// <summary>
    /// This is the number of slots per family; a family's plate turns to colour when its correct
    /// count equals this number.
    /// </summary>
    private const byte QUARK_SLOT_COUNT = 6;
    private const byte LEPTON_SLOT_COUNT = 6;
    private const byte GAUGE_BOSON_SLOT_COUNT = 4;
    private const byte SCALAR_BOSON_SLOT_COUNT = 1;

    /// <summary>
    /// These count the correct placements per family. A correct insert adds one, and the slot's
    /// removal callback takes one away.
    /// </summary>
    private int quarkCorrectCount = 0;
    private int leptonCorrectCount = 0;
    private int gaugeBosonCorrectCount = 0;
    private int scalarBosonCorrectCount = 0;

    private void Start()
    {
        pointsActivity = GetComponent<ParticlePointsActivity>();

        // Trays that the master spawns on a reset join the manager's list on every client.
        ParticleTrayManager manager = FindFirstObjectByType<ParticleTrayManager>();
        if (manager)
            manager.AddTray(this);
    }

    /// <summary>
    /// Unregistering stops the manager's timer from calling UpdateProximity on a destroyed tray.
    /// </summary>
    private void OnDestroy()
    {
        ParticleTrayManager manager = FindFirstObjectByType<ParticleTrayManager>();
        if (manager)
            manager.RemoveTray(this);
    }

    /// <summary>
    /// Collects colliders in an axis-aligned box centred on the tray plus boxOffset, with
    /// half-extents boxSize / 2. A held particle in range moves the highlight to the nearest free
    /// slot. Losing the previously tracked particle drops its release subscription and clears the
    /// highlight and the cached picks.
    /// </summary>
    public void UpdateProximity()
    {
        Collider[] hitColliders = Physics.OverlapBox(transform.position + boxOffset, boxSize / 2f, Quaternion.identity);
        Transform newClosestParticle = FindClosestParticle(hitColliders);

        if (newClosestParticle != null)
        {
            if (newClosestParticle != closestParticleTransform)
            {
                closestParticleTransform = newClosestParticle;
            }
            HighlightClosestSlot(newClosestParticle.position);
        }
        else if (closestParticle)
        {
            closestParticle.ReleaseEvent -= ParticleReleasedInsideZone;
            closestSlot = null;
            closestParticleTransform = null;
            closestParticle = null;
            DisableHighlight();
        }
    }

    /// <summary>
    /// Picks the held, tagged, not-yet-slotted particle nearest the tray's pivot. Squared distance
    /// keeps the same ordering as true distance without a square root. The locals shadow the fields
    /// of the same name, and this. marks the fields.
    /// </summary>
    private Transform FindClosestParticle(Collider[] colliders)
    {
        Transform closestParticleTransform = null;
        float minDistance = float.MaxValue;
        PhysicsParticleSnap closestParticle = null;

        foreach (var collider in colliders)
        {
            if (collider.gameObject.IsTaggedAs("Snappable"))
            {
                var physicsSnap = collider.GetComponent<PhysicsParticleSnap>();
                if (physicsSnap == null) continue;
                if (physicsSnap.isHeld == false) continue;
                if (physicsSnap.isParticleInSlot == true) continue;

                float distance = (collider.transform.position - transform.position).sqrMagnitude;
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestParticleTransform = collider.transform;
                    closestParticle = physicsSnap;
                }
            }
        }

        if (closestParticle != null)
        {
            // When a different particle becomes nearest, the old one loses this tray's release
            // handler, so letting it go no longer snaps it here.
            if (this.closestParticle != null && this.closestParticle != closestParticle)
            {
                this.closestParticle.ReleaseEvent -= ParticleReleasedInsideZone;
            }
            this.closestParticle = closestParticle;

            // Subscribes only while the delegate is empty, because this runs on every proximity
            // pass and a plain += would add the handler again each time. A particle that already
            // carries another subscriber does not get this tray's handler.
            if(this.closestParticle.ReleaseEvent == null)
            {
                this.closestParticle.ReleaseEvent += ParticleReleasedInsideZone;
            }
        }

        return closestParticleTransform;
    }

    /// <summary>
    /// Finds the nearest slot whose IsOccupied is false and moves the shared highlight effect
    /// there. When every slot is occupied, nothing is highlighted and closestSlot becomes null, so
    /// a release then only logs an error.
    /// </summary>
    private void HighlightClosestSlot(Vector3 particlePosition)
    {
        float minDistance = float.PositiveInfinity;
        ParticleTraySlot closestSlot = null;

        foreach (var slot in slots)
        {
            if (!slot.IsOccupied)
            {
                float distance = (slot.transform.position - particlePosition).sqrMagnitude;
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestSlot = slot;
                }
            }
        }

        foreach (var slot in slots)
        {
            if (slot == closestSlot)
            {
                slot.Highlight(highlightParticle);
                break;
            }
        }

        this.closestSlot = closestSlot;

    }

    /// <summary>
    /// StopEmittingAndClear also removes particles already emitted, so the highlight vanishes at
    /// once.
    /// </summary>
    private void DisableHighlight()
    {
        if (highlightParticle.isPlaying)
        {
            highlightParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }

    /// <summary>
    /// The network message goes out first, carrying the view IDs of the current particle and slot.
    /// The local insert follows, and only that local path unsubscribes the release handler and
    /// clears the highlight.
    /// </summary>
    private void ParticleReleasedInsideZone()
    {
        if (closestSlot)
        {
            InsertParticleIntoSlotNetworked(closestParticle.gameObject.GetPhotonView().ViewID, closestSlot.gameObject.GetPhotonView().ViewID);
            InsertParticleIntoSlotLocal(); //Needs to run local code to add particle to Lab Report
        }
        else
        {
            Debug.LogError("Couldn't snap particle into tray. CLOSEST SLOT NULL!");
        }
    }

    #region PUN2RPCS
    /// <summary>
    /// Binds the message name used in InsertParticleIntoSlotNetworked to the remote handler, so the
    /// two strings must match.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("InsertParticleIntoSlot", photonView, InsertParticleIntoSlot);
    }

    private void InsertParticleIntoSlotNetworked(int closestParticleViewID, int closestSlotViewID)
    {
        // OthersBuffered leaves out the sender, which inserts locally. Because the message is
        // buffered, clients that join later also replay the placement.
        photonView.SendTelegram("InsertParticleIntoSlot", RpcTarget.OthersBuffered, new object[] { closestParticleViewID, closestSlotViewID });
    }

    /// <summary>
    /// Unsubscribing first keeps a later release of this same particle from inserting it again.
    /// </summary>
    private void InsertParticleIntoSlotLocal()
    {
        bool correctFamily = false;
        closestParticle.ReleaseEvent -= ParticleReleasedInsideZone;
        // CanParticleScore records the identity as a side effect, so it runs once per placement on
        // each client to keep the family lists in step.
        correctFamily = CanParticleScore(closestParticle, closestSlot);

        if(correctFamily)
        {
            if (!closestParticle.hasParticleAwardedPoints)
            {
                closestParticle.hasParticleAwardedPoints = true;
            }

            // The slot calls RemoveParticleFromCorrectSlot when the particle leaves, which undoes
            // the count added next.
            closestSlot.OnRemoveParticleFromSlot += RemoveParticleFromCorrectSlot;
            AddToParticleCorrectTotals(closestSlot);
            LabReport.Instance.AddWithTimeStamp("Placed a standard model particle (" + closestParticle.particle.GetParticleDisplayName + ") into it's correct slot!");
        }
        else
        {
            LabReport.Instance.AddWithTimeStamp("Placed a standard model particle (" + closestParticle.particle.GetParticleDisplayName + ") into an incorrect slot. Correct family was: " + closestParticle.particle.GetFamilyDisplayName);
        }

        closestParticle.SnapToSlot(correctFamily, closestSlot);
        closestParticle.transform.parent = closestSlot.transform;
        ShowParticleDetails(closestParticle.particle);
        PlayParticleSnapAudioWithRandomPitch();
        DisableHighlight();
    }


    /// <summary>
    /// This is the remote side of the insert: it resolves the particle and slot from their view
    /// IDs, then repeats the scoring, snapping, parenting, details and sound. It adds no Lab Report
    /// entry, makes no release unsubscription and leaves the highlight unchanged.
    /// </summary>
    private void InsertParticleIntoSlot(int closestParticleViewID, int closestSlotViewID)
    {
        PhysicsParticleSnap closestParticle = PhotonView.Find(closestParticleViewID).GetComponent<PhysicsParticleSnap>();
        ParticleTraySlot closestSlot = PhotonView.Find(closestSlotViewID).GetComponent<ParticleTraySlot>();

        bool correctFamily = false;

        correctFamily = CanParticleScore(closestParticle, closestSlot);

        if (correctFamily)
        {
            closestSlot.OnRemoveParticleFromSlot += RemoveParticleFromCorrectSlot;
            AddToParticleCorrectTotals(closestSlot);
        }

        ShowParticleDetails(closestParticle.particle);
        closestParticle.SnapToSlot(correctFamily, closestSlot);

        closestParticle.transform.parent = closestSlot.transform;
        PlayParticleSnapAudioWithRandomPitch();
    }
    #endregion

    /// <summary>
    /// Example: the sixth correct quark makes quarkCorrectCount 6, which equals QUARK_SLOT_COUNT,
    /// so the check that follows turns the quark plate to colour. Families not listed are ignored.
    /// </summary>
    private void AddToParticleCorrectTotals(ParticleTraySlot slot)
    {
        switch (slot.CorrectFamily)
        {
            case ParticleFamily.Quarks:
                quarkCorrectCount++;
                break;
            case ParticleFamily.Leptons:
                leptonCorrectCount++;
                break;
            case ParticleFamily.Gauge_Bosons:
                gaugeBosonCorrectCount++;
                break;
            case ParticleFamily.Scalar_Bosons:
                scalarBosonCorrectCount++;
                break;
            default:
                break;
        }

        CheckPlateCompletion();
    }

    /// <summary>
    /// The identity leaves its family list so it can score again, and the count drops by one.
    /// Scalar bosons keep no list, so only their count changes.
    /// </summary>
    private void RemoveParticleFromCorrectSlot(ParticleTraySlot slot, PhysicsParticle particle)
    {
        switch (slot.CorrectFamily)
        {
            case ParticleFamily.Quarks:
                particlesCorrectlyPlacedInQuarks.Remove(particle.GetParticleID);
                quarkCorrectCount--;
                break;
            case ParticleFamily.Leptons:
                particlesCorrectlyPlacedInLeptons.Remove(particle.GetParticleID);
                leptonCorrectCount--;
                break;
            case ParticleFamily.Gauge_Bosons:
                particlesCorrectlyPlacedInGaugeBosons.Remove(particle.GetParticleID);
                gaugeBosonCorrectCount--;
                break;
            case ParticleFamily.Scalar_Bosons:
                scalarBosonCorrectCount--;
                break;
            default:
                break;
        }

        CheckPlateCompletion();
    }

    /// <summary>
    /// The activeInHierarchy check skips plates already swapped, so each plate's sound plays once.
    /// Nothing here turns a plate back to white when a count drops.
    /// </summary>
    private void CheckPlateCompletion()
    {
        if (quarkCorrectCount == QUARK_SLOT_COUNT)
        {
            if (quarksWhitePlate.activeInHierarchy)
            {
                quarksWhitePlate.SetActive(false);
                quarksColorPlate.SetActive(true);
                plateSnapAudio.Play();
            }
        }

        if (leptonCorrectCount == LEPTON_SLOT_COUNT)
        {
            if (leptonsWhitePlate.activeInHierarchy)
            {
                leptonsWhitePlate.SetActive(false);
                leptonsColorPlate.SetActive(true);
                plateSnapAudio.Play();
            }
        }

        if (gaugeBosonCorrectCount == GAUGE_BOSON_SLOT_COUNT)
        {
            if (gaugeBosonsWhitePlate.activeInHierarchy)
            {
                gaugeBosonsWhitePlate.SetActive(false);
                gaugeBosonsColorPlate.SetActive(true);
                plateSnapAudio.Play();
            }
        }

        if (scalarBosonCorrectCount == SCALAR_BOSON_SLOT_COUNT)
        {
            if (scalarBosonsWhitePlate.activeInHierarchy)
            {
                scalarBosonsWhitePlate.SetActive(false);
                scalarBosonsColorPlate.SetActive(true);
                plateSnapAudio.Play();
            }
        }
        
    }

    /// <summary>
    /// Returns true only when the particle's family matches the slot's and, for quarks, leptons and
    /// gauge bosons, its identity is not yet in that family's list; a first correct placement is
    /// stored there. Example: identity X placed first in a quark slot returns true and is stored,
    /// and another X then returns false. Scalar bosons skip the list and return true whenever the
    /// family matches.
    /// </summary>
    private bool CanParticleScore(PhysicsParticleSnap particle, ParticleTraySlot slot)
    {
        if (particle.particle.GetFamily == slot.CorrectFamily)
        {
            ParticleIdentity particleName = particle.particle.GetParticleID;
            switch (slot.CorrectFamily)
            {
                case ParticleFamily.Quarks:
                    if (particlesCorrectlyPlacedInQuarks.Contains(particleName))
                        return false;
                    else
                        particlesCorrectlyPlacedInQuarks.Add(particleName);
                    break;
                case ParticleFamily.Leptons:
                    if (particlesCorrectlyPlacedInLeptons.Contains(particleName))
                        return false;
                    else
                        particlesCorrectlyPlacedInLeptons.Add(particleName);
                    break;
                case ParticleFamily.Gauge_Bosons:
                    if (particlesCorrectlyPlacedInGaugeBosons.Contains(particleName))
                        return false;
                    else
                        particlesCorrectlyPlacedInGaugeBosons.Add(particleName);
                    break;
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    private void PlayParticleSnapAudioWithRandomPitch()
    {
        // The float Random.Range includes both ends, so the pitch lies between 0.7 and 1.
        float newPitch = Random.Range(0.7f, 1f);
        particleSnapAudio.pitch = newPitch;
        particleSnapAudio.Play();
    }

    #region UI
    /// <summary>
    /// Pushes the name and family texts out by their offsets and hides all three texts. It then
    /// fills them from translation keys and chains the animation: the name slides back, then the
    /// family slides back, then the description fades in. Example: a name at local (0, 0, 0) jumps
    /// to (3, 0, 0) and slides back to (0, 0, 0).
    /// </summary>
    public void ShowParticleDetails(PhysicsParticle particleData)
    {
        particleNameText.transform.localPosition = particleNameText.transform.localPosition + particleNameOffset;
        particleFamilyText.transform.localPosition = particleFamilyText.transform.localPosition + particleFamilyNameOffset;

        SetAlpha(particleNameText, 0f);
        SetAlpha(particleFamilyText, 0f);
        SetAlpha(particleDescriptionText, 0f);

        Color familyColor = particleData.GetColor;
        outerBackgroundImage.color = familyColor;

        VXRLTranslationHandler.Translate(particleNameText, particleData.GetParticleDisplayNameKey);
        VXRLTranslationHandler.Translate(particleFamilyText, particleData.GetFamilyDisplayNameKey);
        particleFamilyText.color = familyColor;
        VXRLTranslationHandler.Translate(particleDescriptionText, particleData.GetParticleDescriptionKey);

        // Cancels tweens on the tray's own object, which includes a description fade still running
        // from an earlier call.
        LeanTween.cancel(gameObject);
        Vector3 nameStartPos = particleNameText.transform.localPosition;
        Vector3 familyStartPos = particleFamilyText.transform.localPosition;

        Vector3 nameEndPos = particleNameText.transform.localPosition - particleNameOffset;
        Vector3 familyEndPos = particleFamilyText.transform.localPosition - particleFamilyNameOffset;
        uiParent.SetActive(true);

        LeanTween.moveLocal(particleNameText.gameObject, nameEndPos, nameMoveDuration)
       .setFrom(nameStartPos)
       .setEase(LeanTweenType.easeInOutQuad)
       .setOnUpdate((float val) =>
       {
           SetAlpha(particleNameText, val);
       })
       .setOnComplete(() =>
       {
           LeanTween.moveLocal(particleFamilyText.gameObject, familyEndPos, familyMoveDuration)
           .setFrom(familyStartPos)
           .setEase(LeanTweenType.easeInOutQuad)
           .setOnUpdate((float val) =>
           {
               // Lerps from the current colour toward the family colour on each update, so the
               // colour converges while the alpha follows the tween value.
               particleFamilyText.color = Color.Lerp(particleFamilyText.color, familyColor, val);
               SetAlpha(particleFamilyText, val);
           })
            .setOnComplete(() =>
            {
                LeanTween.value(gameObject, 0f, 1f, fadeInDuration).setOnUpdate((float val) =>
                {
                    SetAlpha(particleDescriptionText, val);
                });
            });
       });
    }

    /// <summary>
    /// Color is a struct, so the copy is edited and written back; assigning text.color.a directly
    /// does not compile.
    /// </summary>
    private void SetAlpha(TextMeshProUGUI text, float alpha)
    {
        Color textColor = text.color;
        textColor.a = alpha;
        text.color = textColor;
    }
    #endregion

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.black; // Set the color of the Gizmos

        // Transform the gizmos to the current object's position and rotation
        Gizmos.matrix = Matrix4x4.TRS(transform.position + boxOffset, transform.rotation, Vector3.one);

        // Draw a wireframe cube to represent the OverlapBox area
        Gizmos.DrawWireCube(Vector3.zero, boxSize);
    }
}
