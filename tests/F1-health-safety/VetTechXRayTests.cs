/*
 * Covers two pieces of the X-ray. VetTechXRayActivity compares each dial value with its correct
 * value, colours the dial circle and raises the matching event. XrayMachine runs a timed cycle
 * whose screen reads running and then complete as the light box film appears.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The vet tech X-ray: the kVp and time dials are checked against the lesson's settings, and
    // the machine shows the film once its exposure cycle has run.
    public class VetTechXRayTests : HealthSafetyRun
    {
        [Fact]
        public void TheDialsMatchOnlyTheExactSettingsAndTheFilmComesAfterTheCycle()
        {
            var go = Inactive("X-Ray Activity");
            var activity = go.AddComponent<VetTechXRayActivity>();
            var kvpDial = Child<Image>(go, "kVp Dial");
            var timeDial = Child<Image>(go, "Time Dial");
            Set(activity, "kvpDialCircle", kvpDial);
            Set(activity, "timeDialCircle", timeDial);
            activity.correctKVP = 70f;
            activity.correctTime = 0.1f;
            var heard = new System.Collections.Generic.List<string>();
            activity.onKVPCorrect = Event(() => heard.Add("kVp correct"));
            activity.onKVPIncorrect = Event(() => heard.Add("kVp incorrect"));
            activity.onTimeCorrect = Event(() => heard.Add("time correct"));
            activity.onTimeIncorrect = Event(() => heard.Add("time incorrect"));
            go.SetActive(true);

            // The match is exact: 70.0001 against 70 counts as wrong and turns the dial red.
            activity.CheckForCorrectKVPValue(70.0001f);
            Assert.Equal(Color.red, kvpDial.color);
            activity.CheckForCorrectKVPValue(70f);
            Assert.Equal(Color.green, kvpDial.color);
            activity.CheckForCorrectTimeValue(0.2f);
            Assert.Equal(Color.red, timeDial.color);
            // Each check raises exactly one event, in call order.
            Assert.Equal(new[] { "kVp incorrect", "kVp correct", "time incorrect" }, heard);

            var machineGo = Inactive("X-Ray Machine");
            var machine = machineGo.AddComponent<XrayMachine>();
            var screen = Child<TextMeshProUGUI>(machineGo, "Screen");
            var film = new GameObject("Light Box Film");
            film.SetActive(false);
            Set(machine, "screen", screen);
            Set(machine, "lightBoxImage", film);
            machineGo.SetActive(true);

            OnLoop(machine.StartCycle);
            Assert.Equal("Running ..", screen.text);
            // Four seconds in, the film is still hidden.
            EngineLoop.Run(60 * 4);
            Assert.False(film.activeSelf);
            // Up to two more seconds are allowed, and the film must appear within that window.
            EngineLoop.RunUntil(() => film.activeSelf, 60 * 2);
            Assert.True(film.activeSelf);
            Assert.Equal("Complete", screen.text);
            // A Time.time between 5 and 5.1 pins the end of the cycle to about five seconds.
            Assert.InRange(Time.time, 5f, 5.1f);
        }

        /// <summary>
        /// Wraps one listener in a new UnityEvent so that an event field can be filled in one line.
        /// </summary>
        static UnityEvent Event(UnityAction action)
        {
            var e = new UnityEvent();
            e.AddListener(action);
            return e;
        }
    }
}
