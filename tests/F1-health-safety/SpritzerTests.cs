/*
 * Joins a room, then builds a card that wants DFO and two spritzer bottles with distinct view IDs.
 * A hand grabs each bottle in turn, the bottle's nozzle trigger receives the card's collider, and
 * the hand squeezes for two frames and lets go. The Ninhydrin bottle still plays its mist but
 * leaves the card unsprayed. The DFO bottle marks the card sprayed with DFO and starts the
 * correct-feedback sound.
 */
using Autohand;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Tags = BrabeMex.Misc.Tags.Tags;

namespace Program.Tests.F1HealthSafety
{
    // The reagent spritzers: a held bottle squeezed over a sprayable surface sprays it with its
    // liquid, once; a surface that wants another liquid is left as it was.
    public class SpritzerTests : HealthSafetyRun
    {
        /// <summary>
        /// Each bottle gets a one-second feedback clip, 44100 samples at 44100 Hz in mono, so
        /// isPlaying can become true. The object is activated only after every field is set.
        /// </summary>
        static Spritzer Bottle(SpritzerLiquidType liquid, int viewId)
        {
            var go = Inactive(liquid + " Spritzer");
            // View IDs 981 to 983 are fixed and distinct, so the card and each bottle have their
            // own view in the room.
            go.AddComponent<PhotonView>().ViewID = viewId;
            go.AddComponent<Rigidbody>();
            go.AddComponent<Grabbable>();
            var spritzer = go.AddComponent<Spritzer>();
            Set(spritzer, "liquidType", liquid);
            Set(spritzer, "sprayAudioSource", go.AddComponent<AudioSource>());
            var feedback = Child<AudioSource>(go, "Feedback");
            feedback.clip = AudioClip.Create("Correct", 44100, 1, 44100, false);
            Set(spritzer, "correctFeedbackAudioSource", feedback);
            Set(spritzer, "sprayParticleSystem", Child<ParticleSystem>(go, "Mist"));
            Set(spritzer, "trigger", Child<TriggerDelegateObject>(go, "Nozzle"));
            Set(spritzer, "lid", new GameObject("Lid"));
            Set(spritzer, "lidDestination", new GameObject("Lid Down").transform);
            go.SetActive(true);
            return spritzer;
        }

        [Fact]
        public void ASqueezeOverTheSurfaceSpraysItsLiquidOnlyWhereItIsWanted()
        {
            Room();
            var surfaceGo = Inactive("Card");
            surfaceGo.AddComponent<PhotonView>().ViewID = 981;
            Set(surfaceGo.AddComponent<Tags>(), "tags", new[] { "SprayableSurface" });
            var surface = surfaceGo.AddComponent<SprayableSurface>();
            Set(surface, "desiredLiquidType", SpritzerLiquidType.DFO);
            var card = surfaceGo.AddComponent<BoxCollider>();
            surfaceGo.SetActive(true);
            var ninhydrin = Bottle(SpritzerLiquidType.Ninhydrin, 982);
            var dfo = Bottle(SpritzerLiquidType.DFO, 983);
            EngineLoop.Run(2);

            void SqueezeOver(Spritzer bottle)
            {
                var hand = MakeHand();
                hand.TryGrab(bottle.GetComponent<Grabbable>());
                // Sending OnTriggerEnter with the card's collider puts the card under the nozzle
                // without running physics. One frame then passes before the squeeze.
                Get<TriggerDelegateObject>(bottle, "trigger").SendMessage("OnTriggerEnter", card);
                EngineLoop.Run(1);
                hand.Squeeze();
                EngineLoop.Run(2);
                hand.Unsqueeze();
                hand.Release();
            }
            // Ninhydrin goes first, so the card is still unsprayed when the correct DFO bottle
            // arrives.
            SqueezeOver(ninhydrin);
            Assert.False(surface.hasBeenSprayed);
            Assert.True(Get<ParticleSystem>(ninhydrin, "sprayParticleSystem").isPlaying);
            SqueezeOver(dfo);
            Assert.True(surface.hasBeenSprayed);
            Assert.Equal(SpritzerLiquidType.DFO, surface.currentRecievedLiquid);
            Assert.True(Get<AudioSource>(dfo, "correctFeedbackAudioSource").isPlaying);
        }
    }
}
