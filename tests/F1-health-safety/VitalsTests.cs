/*
 * Two patient tests. PatientCondition copies its default chart into the live data when it starts
 * and shows the weight only once the patient is at the scale spot. CheckPulse times a hand held on
 * the wrist, showing a countdown canvas, flashing a light with the pulse, and logging the rate
 * once ten unbroken seconds have passed. The second test feeds a HealthData into VitalSignMachine
 * and checks that readings and graph appear only with both the machine and the temperature sensor
 * on. Trigger messages are sent by hand and frames are stepped one by one, so a hold lasts exactly
 * the frames asked for.
 */
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // Taking a patient's vitals: the patient starts from the default chart, the weight reads only
    // on the scale, and the pulse is taken by holding a hand on the wrist for the whole ten
    // seconds; letting go starts the count again.
    public class VitalsTests : HealthSafetyRun
    {
        [Fact]
        public void ThePulseIsTakenAfterTenSecondsOfAHandOnTheWrist()
        {
            var defaults = ScriptableObject.CreateInstance<PatientData>();
            defaults.PulseRate = 72;
            defaults.Weight = 165;
            var live = ScriptableObject.CreateInstance<PatientData>();
            var patientGo = Inactive("Patient");
            var patient = patientGo.AddComponent<PatientCondition>();
            patient.data = live;
            patient.defaultData = defaults;
            patient.weightScale = Child<TextMeshPro>(new GameObject("Scale Display"), "Text");
            patientGo.SetActive(true);

            var wristGo = Inactive("Wrist");
            wristGo.AddComponent<Light>();
            wristGo.AddComponent<AudioSource>();
            var pulse = wristGo.AddComponent<CheckPulse>();
            pulse.patientCondition = patient;
            pulse.text = Child<TextMeshProUGUI>(wristGo, "Countdown");
            pulse.canvas = new GameObject("Countdown Canvas");
            pulse.canvas.SetActive(false);
            wristGo.SetActive(true);
            EngineLoop.Run(1);
            // The live chart starts empty and takes the default pulse of 72 once the patient is
            // active.
            Assert.Equal(72, live.PulseRate);

            var scale = new GameObject("Scale Spot").transform;
            scale.position = new Vector3(3, 0, 1);
            patient.MeasureWeight(scale);
            // When measured before the patient is moved there, the scale stays blank.
            Assert.Equal("", patient.weightScale.text);
            patient.MovePatient(scale);
            patient.MeasureWeight(scale);
            Assert.Equal("165 lbs", patient.weightScale.text);

            var logs = new List<string>();
            Application.logMessageReceived += (message, stack, type) => logs.Add(message);
            var hand = MakeHand();
            hand.gameObject.tag = "Hand";
            var handCollider = hand.gameObject.AddComponent<SphereCollider>();
            var light = wristGo.GetComponent<Light>();
            int beats = 0;
            // Sends a trigger stay each frame, then steps the frame, counting a beat each time the
            // wrist light turns from off to on within that frame.
            void Hold(int frames)
            {
                for (int i = 0; i < frames; i++)
                {
                    bool wasOn = light.enabled;
                    wristGo.SendMessage("OnTriggerStay", handCollider);
                    if (!wasOn && light.enabled) beats++;
                    EngineLoop.Tick();
                }
            }

            wristGo.SendMessage("OnTriggerEnter", handCollider);
            Assert.True(pulse.canvas.activeSelf);
            Hold(60 * 5);
            wristGo.SendMessage("OnTriggerExit", handCollider);
            Assert.False(pulse.canvas.activeSelf);
            // Letting go after five of the ten seconds hides the canvas and puts the countdown
            // back to the full 10, with no rate logged.
            Assert.Equal(10f, pulse.timerCountDown);
            Assert.DoesNotContain("Pulse Rate: 72", logs);

            wristGo.SendMessage("OnTriggerEnter", handCollider);
            beats = 0;
            // Five frames short of ten seconds there is still no rate; ten more frames carry the
            // hold past ten seconds, and the rate is logged.
            Hold(60 * 10 - 5);
            Assert.DoesNotContain("Pulse Rate: 72", logs);
            Hold(10);
            Assert.Contains("Pulse Rate: 72", logs);
            // 72 beats a minute flash about 12 times in the ten seconds.
            Assert.InRange(beats, 11, 12);
        }

        [Fact]
        public void TheVitalSignMachineReadsThePatientOnlyWithCuffAndThermometerOn()
        {
            Room();
            Report();
            var data = ScriptableObject.CreateInstance<HealthData>();
            data.HeartRate = 88;
            data.OxygenSaturation = 97;
            data.SystolicArterialPressure = 128;
            data.DiastolicArterialPressure = 84;
            data.BodyTemperatureC = "37.4";
            // With resetValuesOnStart off, the values set here are the ones the machine shows,
            // such as 128/84 and 37.4.
            var patient = Inactive("Patient").AddComponent<PatientHealth>();
            patient.resetValuesOnStart = false;
            patient.data = data;
            var go = Inactive("Vital Sign Machine");
            go.AddComponent<PhotonView>().ViewID = 980;
            var machine = go.AddComponent<VitalSignMachine>();
            machine.patientHealth = patient;
            machine.vitalMachineGraphPlotObject = new GameObject("Graph");
            machine.HeartRateReading = Child<TextMeshProUGUI>(go, "HR");
            machine.OxygenSaturationReading = Child<TextMeshProUGUI>(go, "SpO2");
            machine.TemperatureReading = Child<TextMeshProUGUI>(go, "Temp");
            machine.BloodPressureReading = Child<TextMeshProUGUI>(go, "BP");
            go.SetActive(true);
            // The graph starts hidden.
            Assert.False(machine.vitalMachineGraphPlotObject.activeSelf);

            machine.ActivateVitalSignMachine(true);
            EngineLoop.Run(90);
            // With only the machine on, the blood pressure stays blank.
            Assert.Equal("", machine.BloodPressureReading.text);
            machine.ActivateTemperatureSensor(true);
            EngineLoop.Run(90);
            Assert.Equal("128/84", machine.BloodPressureReading.text);
            Assert.Equal("37.4", machine.TemperatureReading.text);
            // Heart rate and oxygen may differ by one from the data: 88 reads as 87 to 89, and 97
            // reads as 96 to 98.
            Assert.InRange(int.Parse(machine.HeartRateReading.text), 87, 89);
            Assert.InRange(int.Parse(machine.OxygenSaturationReading.text), 96, 98);
            Assert.True(machine.vitalMachineGraphPlotObject.activeSelf);

            machine.ActivateVitalSignMachine(false);
            EngineLoop.Run(1);
            // Turning the machine off alone leaves the graph up; it goes only once the temperature
            // sensor is off too.
            Assert.True(machine.vitalMachineGraphPlotObject.activeSelf);
            machine.ActivateTemperatureSensor(false);
            EngineLoop.Run(1);
            Assert.False(machine.vitalMachineGraphPlotObject.activeSelf);
        }
    }
}
