/*
 * Runs a steam-iron layering sequence of towel, analysis paper and towel on three networked place
 * points, each opened only after the previous one is filled. Placing the first towel flattens and
 * freezes it and opens the paper point. Placing the paper locks it against hands and opens the
 * second towel point. The second towel is flattened, frozen and marked as the top towel. Starting
 * the steam begins the paper's fingerprint fade; finishing it destroys the three place-point
 * components and lets both hands grab all three items again.
 */
using UnityEngine;

public class TowelPlacepointManager : MonoBehaviour
{
    [SerializeField] private PlacePointNetworked firstTowelPlacepoint;
    [SerializeField] private PlacePointNetworked paperPlacepoint;
    [SerializeField] private PlacePointNetworked secondTowelPlacepoint;

    [SerializeField] private ForensicsSteamIron associatedSteamIron;

    private GameObject firstTowelPlacepointParent;
    private GameObject paperPlacepointParent;
    private GameObject secondTowelPlacepointParent;

    private FingerprintAnalysisPaper analysisPaperPlaced;

    public ForensicsCloth firstClothPlaced { get; set; }
    private ForensicsCloth secondClothPlaced;

    private Quaternion paperRotation;
    

    private void Start()
    {
        // Parents are cached so that whole place points can be shown and hidden; each place point
        // must have a parent transform.
        firstTowelPlacepointParent = firstTowelPlacepoint.transform.parent.gameObject;
        paperPlacepointParent = paperPlacepoint.transform.parent.gameObject;
        secondTowelPlacepointParent = secondTowelPlacepoint.transform.parent.gameObject;
        
        firstTowelPlacepoint.OnPlaceEvent += OnFirstTowelPlace;
        paperPlacepoint.OnPlaceEvent += OnPaperPlace;
        secondTowelPlacepoint.OnPlaceEvent += OnSecondTowelPlace;

        associatedSteamIron.SteamIronComplete += FinishSteam;
        associatedSteamIron.OnSteamStart += OnSteamStart;

        // A fixed 90 degree turn about Y, applied as the placed paper's local rotation.
        paperRotation = Quaternion.Euler(0, 90, 0);

    }


    private void OnFirstTowelPlace(Autohand.PlacePoint placepoint, Autohand.Grabbable grabbable)
    {
        ForensicsCloth placedCloth = grabbable.GetComponent<ForensicsCloth>();
        // Storing the cloth also keeps ActivateFirstTowelPlacepoint from reopening this step.
        firstClothPlaced = placedCloth;
        placedCloth.Flatten();
        ActivatePaperPlacepoint();
    }

    private void OnPaperPlace(Autohand.PlacePoint placepoint, Autohand.Grabbable grabbable)
    {
        // HandType.none stops the paper being grabbed until FinishSteam restores both hands.
        grabbable.handType = Autohand.HandType.none;
        grabbable.transform.localRotation = paperRotation;
        analysisPaperPlaced = grabbable.GetComponent<FingerprintAnalysisPaper>();
        ActivateSecondTowelPlacepoint();
    }

    private void OnSecondTowelPlace(Autohand.PlacePoint placepoint, Autohand.Grabbable grabbable)
    {
        ForensicsCloth placedCloth = grabbable.GetComponent<ForensicsCloth>();
        secondClothPlaced = placedCloth;
        placedCloth.Flatten();
        placedCloth.isTopTowel = true;
        secondTowelPlacepointParent.SetActive(false);
        placedCloth.GetComponent<Rigidbody>().isKinematic = true;
    }

    public void ActivateFirstTowelPlacepoint()
    {
        // Reopens the first towel point only while no first cloth is stored and its parent is
        // inactive.
        if (firstClothPlaced == null)
        {
            if (!firstTowelPlacepointParent.activeInHierarchy)
            {
                firstTowelPlacepointParent.SetActive(true);
            }
        }
    }

    private void ActivatePaperPlacepoint()
    {
        firstTowelPlacepointParent.SetActive(false);
        paperPlacepointParent.SetActive(true);
        firstClothPlaced.GetComponent<Rigidbody>().isKinematic = true;
    }

    private void ActivateSecondTowelPlacepoint()
    {
        paperPlacepointParent.SetActive(false);
        secondTowelPlacepointParent.SetActive(true);
        analysisPaperPlaced.GetComponent<Rigidbody>().isKinematic = true;
    }
    
    private void OnSteamStart()
    {
        analysisPaperPlaced.StartFingerprintVisibilityLerp();
    }
    
    private void FinishSteam()
    {
        // Destroying the PlacePointNetworked components, rather than their objects, stops further
        // placements on them.
        Destroy(firstTowelPlacepoint);
        Destroy(paperPlacepoint);
        Destroy(secondTowelPlacepoint);
        firstClothPlaced.GetComponent<Autohand.Grabbable>().handType = Autohand.HandType.both;
        analysisPaperPlaced.GetComponent<Autohand.Grabbable>().handType = Autohand.HandType.both;
        secondClothPlaced.GetComponent<Autohand.Grabbable>().handType = Autohand.HandType.both;
    }
}
