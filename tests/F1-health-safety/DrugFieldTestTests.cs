using Autohand;
using BrabeMex.Misc;
using BrabeMex.Misc.Tags;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The universal reagent kit: grabbing the bag opens it, a powder dropped in closes it,
    // squeezing breaks the reagent tubes, and shaking tints the fluid by the drug and scores.
    public class DrugFieldTestTests : HealthSafetyRun
    {
        UniversalReagentSystem kit;
        Grabbable bag;
        Rigidbody body;
        SkinnedMeshRenderer bagMesh, fluid;
        GameObject tubes;

        void MakeKit()
        {
            Room();
            Report();
            var go = Inactive("Universal Reagent Kit");
            go.AddComponent<PhotonView>().ViewID = 930;
            bag = go.AddComponent<Grabbable>();
            body = go.AddComponent<Rigidbody>();
            kit = go.AddComponent<UniversalReagentSystem>();
            bagMesh = Child<SkinnedMeshRenderer>(go, "Bag");
            fluid = Child<SkinnedMeshRenderer>(go, "Fluid");
            fluid.sharedMaterial = new Material((Shader)null);
            fluid.gameObject.SetActive(false);
            var powder = Child<MeshRenderer>(go, "Powder");
            powder.sharedMaterial = new Material((Shader)null);
            powder.gameObject.SetActive(false);
            tubes = Child<Transform>(go, "Tubes").gameObject;
            Set(kit, "bagSkinnedMeshRenderer", bagMesh);
            Set(kit, "fluidSkinnedMeshRenderer", fluid);
            Set(kit, "powderInBag", powder.gameObject);
            Set(kit, "tubesInsideBag", tubes);
            Set(kit, "placePoint", Child<PlacePoint>(go, "Pill Point"));
            Set(kit, "fluidFinishParticles", Child<ParticleSystem>(go, "Finish"));
            Set(kit, "pillPlaceTransform", Child<Transform>(go, "Pill Spot"));
            foreach (var audio in new[] { "bagGrabAudioSource", "bagOpenAudioSource", "bagCloseAudioSource", "glassBreakAudio", "fluidFinishAudio", "powderPourAudio" })
                Set(kit, audio, go.AddComponent<AudioSource>());
            Set(kit, "cocaineEvidenceFluidColor", Color.blue);
            Set(kit, "bagBlendSpeed", 25f);
            Set(kit, "fluidBlendSpeed", 25f);
            Set(kit, "powderBlendSpeed", 0.25f);
            Set(kit, "colorLerpRate", 0.25f);
            Set(kit, "requiredShakeForce", 100f);
            go.SetActive(true);
            EngineLoop.Run(1);
        }

        static Collider Powder(ForensicDrugEvidenceType type)
        {
            var go = new GameObject("Powder Sample");
            go.AddComponent<Tags>().AddTag("Powder");
            go.AddComponent<ForensicDrugEvidence>().drugType = type;
            return go.AddComponent<BoxCollider>();
        }

        Hand OpenBag()
        {
            var hand = MakeHand();
            hand.TryGrab(bag);
            EngineLoop.Run(6);
            Assert.Equal(100f, bagMesh.GetBlendShapeWeight(0));
            return hand;
        }

        [Fact]
        public void CocaineShakenInTheBagTurnsTheFluidItsColourAndScoresThirty()
        {
            MakeKit();
            var hand = OpenBag();
            var point = Get<PlacePoint>(kit, "placePoint");
            Assert.True(point.gameObject.activeSelf);

            var cocaine = Powder(ForensicDrugEvidenceType.Cocaine);
            kit.SendMessage("OnTriggerEnter", cocaine);
            EngineLoop.Run(6);
            Assert.False(cocaine.gameObject.activeSelf);
            Assert.Equal(0f, bagMesh.GetBlendShapeWeight(0));
            Assert.False(point.gameObject.activeSelf);

            hand.Squeeze();
            Assert.False(tubes.activeSelf);
            Assert.True(fluid.gameObject.activeSelf);
            // 2 m/s of a 1 kg bag over a 0.02 s step reads 100: not above the force needed.
            body.linearVelocity = new Vector3(0, 2, 0);
            EngineLoop.Run(180);
            Assert.Equal(0, LabReport.Instance.SessionPointsTotal);
            body.linearVelocity = new Vector3(0, 3, 0);
            EngineLoop.Run(180);
            Assert.Equal(Color.blue, fluid.material.color);
            Assert.Equal(30, LabReport.Instance.SessionPointsTotal);
            Assert.True(kit.gameObject.IsTaggedAs("URSPositive"));
            Assert.True(kit.GetComponent<ForensicsPhysicalEvidence>().isMiscEvidence);
        }

        [Fact]
        public void APowderWithNoDrugLeavesTheFluidClearAndTheBagUnflagged()
        {
            MakeKit();
            var hand = OpenBag();
            kit.SendMessage("OnTriggerEnter", Powder(ForensicDrugEvidenceType.NoDrug));
            EngineLoop.Run(6);
            hand.Squeeze();
            body.linearVelocity = new Vector3(0, 3, 0);
            EngineLoop.Run(180);
            Assert.Equal(Color.white, fluid.material.color);
            Assert.False(kit.gameObject.IsTaggedAs("URSPositive"));
            Assert.Null(kit.GetComponent<ForensicsPhysicalEvidence>());
        }

        [Fact]
        public void APillSetOnThePlacePointTestsAsFentanylAndScoresThirty()
        {
            MakeKit();
            Set(kit, "fentynlEvidenceFluidColor", Color.red);
            var hand = OpenBag();
            var pill = new GameObject("Pill");
            pill.AddComponent<Tags>().AddTag("Pill");
            pill.AddComponent<ForensicDrugEvidence>().drugType = ForensicDrugEvidenceType.Fentanyl;
            Get<PlacePoint>(kit, "placePoint").Place(pill.AddComponent<Grabbable>());
            EngineLoop.Run(6);
            Assert.Equal(0f, bagMesh.GetBlendShapeWeight(0));

            hand.Squeeze();
            body.linearVelocity = new Vector3(0, 3, 0);
            EngineLoop.Run(180);
            Assert.Equal(Color.red, fluid.material.color);
            Assert.Equal(30, LabReport.Instance.SessionPointsTotal);
            Assert.True(kit.gameObject.IsTaggedAs("URSPositive"));
            Assert.NotNull(kit.GetComponent<ForensicsPhysicalEvidence>());
        }

        [Fact]
        public void SqueezingBeforeAnythingIsInTheBagBreaksNothing()
        {
            MakeKit();
            var hand = OpenBag();
            hand.Squeeze();
            Assert.True(tubes.activeSelf);
            Assert.False(fluid.gameObject.activeSelf);
        }
    }
}
