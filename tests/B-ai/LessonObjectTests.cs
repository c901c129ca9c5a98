using Autohand;
using AIPlayer;
using UnityEngine;
using Xunit;

namespace Program.Tests.B_ai
{
    // A lesson's 3D model: it is made grabbable and turns slowly about its vertical axis while not held; a hand that takes
    // it stops the turning and lets it move, and letting go puts it back in place and turns it again.
    public class LessonObjectTests : EngineRun
    {
        [Fact]
        public void TheModelTurnsUntilGrabbedAndGoesBackWhenLetGo()
        {
            var holder = new GameObject("Object event").AddComponent<LessonObject>();
            var model = new GameObject("Heart model");
            model.transform.SetParent(holder.transform);
            holder.SetupLessonObject(model);
            var body = model.GetComponent<Rigidbody>();
            Assert.True(body.isKinematic);
            Assert.Equal(31, model.layer);

            // A turn takes 4 s: after one second it stands at 90 degrees.
            EngineLoop.Run(60);
            Assert.Equal(90f, model.transform.eulerAngles.y, 0);

            var hand = new GameObject("Hand").AddComponent<Hand>();
            bool grabbed = false;
            holder.OnObjectGrabbed += () => grabbed = true;
            hand.TryGrab(model.GetComponent<Grabbable>());
            Assert.True(grabbed);
            Assert.False(body.isKinematic);
            model.transform.localPosition = new Vector3(0.3f, 0.2f, 0f);
            float held = model.transform.eulerAngles.y;
            EngineLoop.Run(30);
            Assert.Equal(held, model.transform.eulerAngles.y);

            hand.Release();
            Assert.True(body.isKinematic);
            Assert.Equal(Vector3.zero, model.transform.localPosition);
            EngineLoop.Run(30);
            Assert.NotEqual(0f, model.transform.eulerAngles.y);
        }
    }
}
