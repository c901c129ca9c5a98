/*
 * Slideshow that publishes a slide's event on the bus the first time that slide is shown, and
 * spawns networked tablets. Once the room is joined, it clears every slide event's flag and
 * publishes the starting slide's event. It then registers the tablet prefab and wires the spawn
 * button. Spawning instantiates the tablet over Photon and marks the local copy as creator. It
 * then sends a buffered InitTablet telegram so every client, later joiners included, calls
 * OnSpawnIn with the spawning player.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using System.Collections;
using Autohand;

public class TabletSlideshowDemo :MonoBehaviourPun,ILazyTelegram
{
    [SerializeField] private EventAggregatorQueued eventBus;
    /// <summary>
    /// Indexed in step with slides, so it needs an entry for every slide.
    /// </summary>
    [SerializeField] private TabletSlideDemoEvent[] slideEvents;
    [SerializeField] GameObject[] slides;
    [SerializeField] private Button spawnTabletButton;
    [SerializeField] private Transform spawnTabletTransform;
    [SerializeField] private GameObject sdkTabletPrefab;

    private GameObject currentSlide;
    private int slideIndex;

    private void Start() {
        StartCoroutine(SetupUIWhenReady());
    }

    private IEnumerator SetupUIWhenReady() {
        yield return new WaitUntil(() => PhotonNetwork.InRoom);

        // The first slide is taken as the visible one; slideIndex starts at 0.
        currentSlide = slides[0];

        // Reset the invocation state of all events
        foreach (var slideEvent in slideEvents) {
            slideEvent.hasAlreadyBeenInvoked = false;
        }
        eventBus.Publish(slideEvents[slideIndex]);
        
        slideEvents[slideIndex].hasAlreadyBeenInvoked = true; // Mark the event as already invoked

        // Registers the prefab under the name SpawnTablet passes to PhotonNetwork.Instantiate.
        PhotonNetwork.PrefabPool.RegisterPrefab("Tablet", sdkTabletPrefab);

        // Setup UI
        spawnTabletButton.onClick.AddListener(SpawnTablet);
    }

    public void OnRightButtonClick() {
        // Stops at the last slide: with 4 slides, slideIndex goes 0, 1, 2, 3 and further clicks do
        // nothing; a slide's event is published only the first time it is reached.
        if (slideIndex < slides.Length - 1) {
            slideIndex++;
            currentSlide.SetActive(false);
            slides[slideIndex].SetActive(true);
            currentSlide = slides[slideIndex];

            if (!slideEvents[slideIndex].hasAlreadyBeenInvoked) {
                Debug.LogError($"Publish this event {slideEvents[slideIndex]}");
                eventBus.Publish(slideEvents[slideIndex]);
                slideEvents[slideIndex].hasAlreadyBeenInvoked = true;
            } 
        }
    }

    public void OnLeftButtonClick() {
        // Going back publishes a slide's event only if it hasn't gone out yet.
        if (slideIndex > 0) {
            slideIndex--;
            currentSlide.SetActive(false);
            slides[slideIndex].SetActive(true);
            currentSlide = slides[slideIndex];

            if (!slideEvents[slideIndex].hasAlreadyBeenInvoked) {
                Debug.LogError($"Publish this event {slideEvents[slideIndex]}");
                eventBus.Publish(slideEvents[slideIndex]);
                slideEvents[slideIndex].hasAlreadyBeenInvoked = true;
            }
        }
    }

    private void SpawnTablet() {
        GameObject tabletGameObject = PhotonNetwork.Instantiate("Tablet", spawnTabletTransform.position, spawnTabletTransform.rotation);
        SampleTablet tablet = tabletGameObject.GetComponent<SampleTablet>();

        // Set right away so this client counts as creator before InitTablet arrives.
        tablet.AmCreator = true;

        InitTabletNetworked(tablet.photonView.ViewID, PhotonNetwork.LocalPlayer);
    }

    private void InitTabletNetworked(int tabletViewID, Player playerWhoSpawned)
    {
        // Buffered via the server so players who join later also run InitTablet for this tablet;
        // the spawning client receives it too.
        photonView.SendTelegram("InitTablet", RpcTarget.AllBufferedViaServer, tabletViewID, playerWhoSpawned);
    }

    private void InitTablet(int tabletViewID, Player playerWhoSpawned)
    {
        // The telegram carries the PhotonView ID rather than the object, so the tablet is looked
        // up by that ID.
        SampleTablet sampleTablet = PhotonView.Find(tabletViewID).GetComponent<SampleTablet>();
        sampleTablet.OnSpawnIn(playerWhoSpawned);
    }


    public void LazyRegister()
    {
        Telegram.Register("InitTablet", photonView, (System.Action<int, Player>)InitTablet);
    }

    [Button]
    public void PublishTestMethod()
    {
        // Invokes whatever listeners testEvent has, such as TestMethod with an event asset.
        testEvent.Invoke();
    }

    [SerializeField]
    public UnityEvent testEvent;

    public void TestMethod(SampleTabletEvent eventTest)
    {
        Debug.LogError("Hit method");
        eventBus.Publish(eventTest);
    }

}
