/*
 * Tests the fire safety phone's 911 call, timed with Time.time. The dial button is clicked inside
 * the loop, a repeat press follows, and the operator voice is a three-second silent clip. The test
 * waits first for the operator to start and then for the call event, and counts the event to show
 * it fires once.
 */
using Autohand;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The fire safety phone: dialling 911 rings for five seconds, the operator speaks, and only
    // then is the call made and the report shown.
    public class EmergencyCallTests : HealthSafetyRun
    {
        [Fact]
        public void The911CallIsMadeOnceTheOperatorHasSpoken()
        {
            var go = Inactive("Phone");
            go.AddComponent<Grabbable>();
            var phone = go.AddComponent<FSPhone>();
            // The button sits on its own panel, so the test can check the panel is hidden once
            // dialling starts.
            var buttonPanel = new GameObject("Call Panel");
            var dial = Child<Button>(buttonPanel, "Dial 911");
            var dialing = Child<TextMeshProUGUI>(go, "Dialing");
            var clock = Child<TextMeshProUGUI>(go, "Clock");
            var reportSuccess = new GameObject("Report Success");
            var operatorVoice = go.AddComponent<AudioSource>();
            // Because it does not play on awake, isPlaying turning true marks the moment the
            // operator starts.
            operatorVoice.playOnAwake = false;
            // The clip is 44100 samples a second for three seconds.
            operatorVoice.clip = AudioClip.Create("operator", 44100 * 3, 1, 44100, false);
            Set(phone, "dial911Button", dial);
            Set(phone, "dialingText", dialing);
            Set(phone, "lockScreenTimeText", clock);
            Set(phone, "lockScreenDateText", Child<TextMeshProUGUI>(go, "Date"));
            Set(phone, "reportSuccessObject", reportSuccess);
            Set(phone, "dialAudio", go.AddComponent<AudioSource>());
            Set(phone, "operatorAudio", operatorVoice);
            Set(phone, "callToneAudio", go.AddComponent<AudioSource>());
            int calls = 0;
            phone.On911CallMade += () => calls++;
            go.SetActive(true);
            EngineLoop.Run(1);
            Assert.False(reportSuccess.activeSelf);
            // The lock screen clock is filled in at start.
            Assert.NotEqual("", clock.text);

            OnLoop(() => dial.OnPointerClick(new PointerEventData(null)));
            Assert.False(buttonPanel.activeSelf);
            Assert.True(dialing.gameObject.activeSelf);
            Assert.StartsWith("Dialing 911", dialing.text);
            // A second press while it rings starts no second call.
            OnLoop(phone.OnDial911ButtonPressed);

            // The operator starts at about five seconds, before any call event.
            EngineLoop.RunUntil(() => operatorVoice.isPlaying, 60 * 6);
            Assert.InRange(Time.time, 5f, 5.1f);
            Assert.Equal(0, calls);

            // The call event follows when the three-second voice ends, at about eight seconds.
            // Five more seconds show it fires only once.
            EngineLoop.RunUntil(() => calls > 0, 60 * 4);
            Assert.InRange(Time.time, 8f, 8.1f);
            EngineLoop.Run(60 * 5);
            Assert.Equal(1, calls);
            Assert.True(reportSuccess.activeSelf);
            Assert.False(dialing.gameObject.activeSelf);
        }
    }
}
