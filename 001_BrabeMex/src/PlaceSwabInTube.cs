/*
 * Turns a test tube into a networked swab holder that runs the Kastle-Meyer colour change when a
 * blood swab meets either Kastle-Meyer recipe output. Grabbing the closed tube opens it on every
 * client. Pushing a held swab into its trigger sends a buffered telegram that hides the swab,
 * shows the tube's own swab with the same fluid and colour, and adds the evidence component to the
 * tube. The reaction can start in either order: OnSwabEnter handles a recipe that came first, and
 * OnRecipe handles a swab that came first. Only the client that inserted the swab adds points to
 * the lab report.
 */
using Autohand;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Fluids;
using BrabeMex.Misc;
using static BrabeMex.Fluids.FluidManager;

public class PlaceSwabInTube : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField] private ForensicsTubeSwab swabInTube;
    [SerializeField] private GameObject lid;
    private bool isSwabInTube;
    /// <summary>
    /// Latches on the first recipe reported while the tube holds fluid; later recipe events are
    /// ignored.
    /// </summary>
    private bool isRecipeComplete;
    private FluidContainer fluidContainer;
    private ForensicSwab swabFromTesting;
    [SerializeField] private AudioSource lidOpenAudioSource;
    private bool isTubeOpen;
    private Grabbable grabbable;
    private FluidRecipe currentFluidRecipe;
    private FluidRecipe kastleMeyersFluidRecipe;
    /// <summary>
    /// Set only on the client whose hand held the swab and never cleared, so scoring happens on
    /// that client alone.
    /// </summary>
    private bool isClientWhoStartedReaction;

    [SerializeField] private Color kastleMeyersEndSwabColor;

    void Start()
    {
        // Listens to the first two recipes in FluidManager; both route to OnRecipe, which checks
        // the output name itself.
        FluidManager.Instance.fluidRecipes[0].onRecipe.AddListener(OnRecipe);
        FluidManager.Instance.fluidRecipes[1].onRecipe.AddListener(OnRecipe);
        grabbable = GetComponent<Grabbable>();
        grabbable.OnGrabEvent += OnGrab;
        fluidContainer = GetComponent<FluidContainer>();
        CloneTubeSwabMaterial();
    }

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        // OpenTestTube sets isTubeOpen on every client, so later grabs send nothing.
        if (!isTubeOpen)
        {
            OpenTestTubeNetworked();
        }
    }

    private void OpenTestTubeNetworked()
    {
        this.photonView.SendTelegram("OpenTestTube", RpcTarget.All);
    }

    private void OpenTestTube()
    {
        lid.SetActive(false);
        lidOpenAudioSource.Play();
        isTubeOpen = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!isSwabInTube && other.gameObject.IsTaggedAs("Swab"))
        {
            Grabbable hitGrabComponent = other.attachedRigidbody.GetComponent<Grabbable>();

            // Only the client holding the swab sends the telegram, so one insertion produces one
            // message.
            if (hitGrabComponent.IsHeld())
            {
                isClientWhoStartedReaction = true;
                // Releases the first hand holding the swab before OnSwabEnter hides it.
                hitGrabComponent.ForceHandRelease(hitGrabComponent.GetHeldBy()[0]);
                OnSwabEnterNetworked(other.attachedRigidbody.gameObject.GetPhotonView().ViewID);
            }
        }
    }

    private void OnSwabEnterNetworked(int viewID)
    {
        // Buffered so clients joining later also see the swab in the tube.
        this.photonView.SendTelegram("OnSwabEnter", RpcTarget.AllBuffered, viewID);
    }

    private void OnSwabEnter(int viewID)
    {
        isSwabInTube = true;
        swabFromTesting = PhotonView.Find(viewID).gameObject.GetComponent<ForensicSwab>();
        // The tube now carries the component that evidence bags look for.
        this.gameObject.AddComponent<ForensicsPhysicalEvidence>().Init();

        if (swabFromTesting != null)
        {
            swabFromTesting.gameObject.SetActive(false);
            swabInTube.fluidType = swabFromTesting.fluidType;
            swabInTube.SetSwabTipColor(swabFromTesting.currentColor);
            swabInTube.gameObject.SetActive(true);

            // This order covers a recipe that finished before the swab went in.
            if (swabInTube.fluidType == ForensicFluidType.Blood &&
                currentFluidRecipe.output != null &&
                (currentFluidRecipe.output == "kastle_meyers_a" || currentFluidRecipe.output == "kastle_meyers_b"))
            {
                StartKastleMeyersReaction();
            }
        }
        else
        {
            Debug.LogError("Swab from testing is null!");
        }
    }

    public void OnRecipe(FluidRecipe recipe)
    {
        // Recipes reported while the tube is empty are ignored and don't latch isRecipeComplete.
        if (!isRecipeComplete && fluidContainer.FluidMl() > 0f)
        {
            if (recipe.output == "kastle_meyers_a" || recipe.output == "kastle_meyers_b")
            {
                kastleMeyersFluidRecipe = recipe;
            }

            currentFluidRecipe = recipe;

            // This path checks the swab's fluid type and the recipe output, like the swab
            // entry path.
            if (isSwabInTube &&
                swabInTube.fluidType == ForensicFluidType.Blood &&
                (recipe.output == "kastle_meyers_a" || recipe.output == "kastle_meyers_b"))
            {
                StartKastleMeyersReaction();
            }

            isRecipeComplete = true;
        }
    }

    private void StartKastleMeyersReaction()
    {
        // Setting the target colour and flag hands the colour fade over to ForensicsTubeSwab.
        swabInTube.desiredEndColor = kastleMeyersEndSwabColor;
        swabInTube.isLerpingColor = true;

        swabInTube.PlayReactionStartedEffects();

        //Player that started the reaction records in the lab report that they completed the test
        if (isClientWhoStartedReaction)
        {
            LabReport.Instance.AddWithTimeStamp("Player completed Kastle-Meyer blood test.");
            // Example: a total of 100 becomes 135, and the log line reports 135.
            LabReport.Instance.SessionPointsTotal += 35;
            LabReport.Instance.AddWithTimeStamp($"|+35 pts for completing Kastle-Meyer blood test. Total player score: {LabReport.Instance.SessionPointsTotal}");
        }
    }
   
    //for LOCAL USER only, copies material so that only the local users material swatch changes color
    public void CloneTubeSwabMaterial()
    {
        // Copying the template lets colour changes affect only this tube's swab tip, not other
        // users of the template material.
        Material copiedSwabMaterial = new Material(swabInTube.swabTipMaterialToCopy);
        swabInTube.swabTipMeshRenderer.material = copiedSwabMaterial;
        swabInTube.swabTipMaterial = swabInTube.swabTipMeshRenderer.material;
    }

    #region NETWORKING

    public void LazyRegister()
    {
        // These names must match the strings passed to SendTelegram; OnSwabEnter carries the
        // swab's view ID.
        Telegram.Register<int>("OnSwabEnter", this.photonView, OnSwabEnter);
        Telegram.Register("OpenTestTube", this.photonView, OpenTestTube);
    }

    #endregion
}
