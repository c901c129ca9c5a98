using Autohand;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.F2Trades
{
    // Job: the welding bench's gear: the hint over the gear's empty hook and the hood that snaps open or shut.
    public class WeldingTests : EngineRun
    {
        [Fact]
        public void HintPlaysOverTheGearsEmptyHookOnlyWhileTheHookIsOnAndStopsOnceTheGearHangsThere()
        {
            var hook = Scene.Make<PlacePoint>("Gloves hook");
            hook.enabled = false;
            var hint = Scene.Make<ParticleSystem>("Hint sparkles");
            hint.Stop();
            var gloves = Scene.Object("Gloves");
            gloves.AddComponent<Rigidbody>();
            gloves.AddComponent<Grabbable>();
            var ppe = gloves.AddComponent<WeldingPPE>().Set("point", hook).Set("particle", hint);
            EngineLoop.Run(2);
            Assert.True(hint.isStopped);

            ppe.ForceConnect();
            EngineLoop.Run(1);
            Assert.True(hook.enabled);
            Assert.Same(gloves.GetComponent<Grabbable>(), hook.placedObject);
            Assert.True(hint.isStopped);

            hook.Remove();
            EngineLoop.Run(1);
            Assert.True(hint.isPlaying);
        }

        static WeldMaskSnap Hood(out int[] closes)
        {
            var helmet = Scene.Object("Welding helmet");
            var hood = Scene.Make<WeldMaskSnap>("Hood", helmet.transform);
            hood.gameObject.AddComponent<HingeJoint>();
            hood.newPosition = new Vector3(0, 0.05f, 0.02f);
            hood.onOpen = new UnityEvent();
            hood.onClose = new UnityEvent();
            var count = new int[1];
            hood.onClose.AddListener(() => count[0]++);
            closes = count;
            return hood;
        }

        [Fact]
        public void HoodLetGoPastFortyFiveDegreesSnapsFullyOpenAndShortOfItSnapsShut()
        {
            var hood = Hood(out var closes);
            hood.transform.localEulerAngles = new Vector3(300, 0, 0);
            hood.Snap();
            Assert.Equal(new Vector3(0, 0.18275f, 0.18275f), hood.transform.localPosition);
            Assert.Equal(270f, hood.transform.localEulerAngles.x, 3);
            Assert.Equal(0, closes[0]);

            hood.transform.localEulerAngles = new Vector3(330, 0, 0);
            hood.Snap();
            Assert.Equal(hood.newPosition, hood.transform.localPosition);
            Assert.Equal(Vector3.zero, hood.transform.localEulerAngles);
            Assert.Equal(1, closes[0]);
        }
    }
}
