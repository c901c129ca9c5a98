using Autohand;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: grabbing a shared object takes its ownership from the player who had it, and letting it go on a
    // networked place point places it there (GrabbableNetworkController, XRUserTransformable, PlacePointNetworked).
    public class SharedGrabTests : EngineRun
    {
        static int viewId = 600;

        public SharedGrabTests()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("D");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>().ViewID = ++viewId;
            telegrams.AddComponent<TelegramSystem.Telegram>();
        }

        // An object another player (actor 2) holds the ownership of, as this client sees it: kinematic.
        static (PhotonView view, Grabbable grab, Rigidbody body) Shared(string name, OwnershipOption transfer)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var view = go.AddComponent<PhotonView>();
            view.ViewID = ++viewId;
            view.OwnershipTransfer = transfer;
            view.TransferOwnership(2);
            var body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            var grab = go.AddComponent<Grabbable>();
            go.AddComponent<GrabbableNetworkController>();
            go.SetActive(true);
            return (view, grab, body);
        }

        static PlacePointNetworked Point(Vector3 at)
        {
            var go = new GameObject("Place point");
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<PhotonView>().ViewID = ++viewId;
            var point = go.AddComponent<PlacePointNetworked>();
            point.OnPlaceLocal = new UnityEvent();
            go.SetActive(true);
            return point;
        }

        [Fact]
        public void GrabbingTakesTheOwnershipAndLettingGoOnThePointPlacesIt()
        {
            var (view, grab, body) = Shared("Weight", OwnershipOption.Takeover);
            var transformable = grab.gameObject.AddComponent<XRUserTransformable>();
            int possessed = 0, freed = 0, placed = 0;
            transformable.onPossessed.AddListener(() => possessed++);
            transformable.onFreed.AddListener(() => freed++);
            var point = Point(new Vector3(0f, 1f, 0.5f));
            point.OnPlaceLocal.AddListener(() => placed++);
            var hand = new GameObject("Right hand").AddComponent<Hand>();
            EngineLoop.Run(2);
            Assert.False(view.IsMine);

            hand.TryGrab(grab);
            EngineLoop.Run(5);
            Assert.True(view.IsMine);
            Assert.False(body.isKinematic);
            Assert.True(transformable.GetGrabbableNetworkController.IsHeldNetworked);
            Assert.Equal(1, possessed);

            grab.transform.position = new Vector3(0f, 1.05f, 0.5f);
            hand.Release();
            EngineLoop.Run(2);
            Assert.Same(grab, point.GetPlacedObject());
            Assert.Same(point.transform, grab.transform.parent);
            Assert.Equal(1, placed);
            Assert.Equal(1, freed);
            Assert.False(transformable.GetGrabbableNetworkController.IsHeldNetworked);
        }

        [Fact]
        public void AFixedOwnershipIsNotTakenByAGrab()
        {
            var (view, grab, body) = Shared("Bolted tool", OwnershipOption.Fixed);
            var hand = new GameObject("Left hand").AddComponent<Hand>();
            EngineLoop.Run(2);

            hand.TryGrab(grab);
            EngineLoop.Run(10);

            Assert.False(view.IsMine);
            Assert.True(body.isKinematic);
            Assert.True(grab.GetComponent<GrabbableNetworkController>().IsChangingOwnership);
        }

        // The place point takes an object whose name or Unity tag it lists (the tag unless told to ignore Unity tags),
        // never a listed blacklisted one, and only one at a time.
        [Fact]
        public void ThePlacePointTakesOnlyItsNamesOrTagsAndOneObject()
        {
            var point = Point(Vector3.zero);
            point.placeNames = new[] { "Battery" };
            point.blacklistNames = new[] { "Dead" };
            Grabbable Item(string name, string tag = "Untagged")
            {
                var go = new GameObject(name) { tag = tag };
                go.AddComponent<PhotonView>().ViewID = ++viewId;
                return go.AddComponent<Grabbable>();
            }
            var battery = Item("Battery AA");
            var cup = Item("Cup");
            var tagged = Item("Cell", "Battery");
            var dead = Item("Dead Battery");
            EngineLoop.Run(1);

            Assert.True(point.CanPlace(battery));
            Assert.False(point.CanPlace(cup));
            Assert.False(point.CanPlace(dead));
            Assert.True(point.CanPlace(tagged));
            point.ignoreUnityTags = true;
            Assert.False(point.CanPlace(tagged));

            point.Place(battery);
            Assert.False(point.CanPlace(Item("Battery C")));
        }
    }
}
