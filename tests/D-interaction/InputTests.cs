using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: the on-screen stick of the desktop and touch rig (ThumbstickController): a drag gives axis values
    // no longer than one, and letting go centres the stick.
    public class InputTests : EngineRun
    {
        [Fact]
        public void DraggingTheStickGivesItsAxesUpToFullTiltAndLettingGoCentresIt()
        {
            var stick = new GameObject("Stick", typeof(RectTransform));
            var background = stick.GetComponent<RectTransform>();
            background.sizeDelta = new Vector2(200f, 200f);
            background.position = new Vector3(100f, 100f, 0f);
            var handleGo = new GameObject("Handle", typeof(RectTransform));
            handleGo.transform.SetParent(stick.transform, false);
            var handle = handleGo.GetComponent<RectTransform>();
            var controller = stick.AddComponent<ThumbstickController>();
            EngineLoop.Run(1);
            PointerEventData At(float x, float y) => new PointerEventData(null) { position = new Vector2(x, y) };

            controller.OnPointerDown(At(150f, 100f));
            EngineLoop.Run(1);
            Assert.Equal(0.5f, controller.Horizontal(), 4);
            Assert.Equal(0f, controller.Vertical(), 4);
            Assert.Equal(new Vector2(50f, 0f), handle.anchoredPosition);
            Assert.True(controller.Touched);

            controller.OnDrag(At(400f, 500f));
            Assert.Equal(0.6f, controller.Horizontal(), 4);
            Assert.Equal(0.8f, controller.Vertical(), 4);

            controller.OnPointerUp(At(400f, 500f));
            EngineLoop.Run(1);
            Assert.Equal(0f, controller.Horizontal());
            Assert.Equal(Vector2.zero, handle.anchoredPosition);
            Assert.False(controller.Touched);
        }
    }
}
