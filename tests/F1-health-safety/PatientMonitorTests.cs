/*
 * Builds a patient with fixed starting vitals and a networked monitor wired to three text readouts
 * and three rhythm graphs, then runs the engine loop and checks the readings and which graph is
 * active. MakeMonitor joins an offline Photon room first, because the monitor carries a PhotonView
 * and offline mode makes the local client the room's master. A test may call MakeMonitor more than
 * once. Each call replaces the monitor and graph fields, so later asserts read the newest monitor.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The patient monitor: the master client drifts the patient's vitals twice a second within
    // their bounds and shows the rhythm graph that heart rate and oxygen call for.
    public class PatientMonitorTests : HealthSafetyRun
    {
        EKGSimulation monitor;
        GameObject sinus, brady, vtach;

        /// <summary>
        /// resetValuesOnStart is turned off so that the vitals written to data are the ones the
        /// monitor starts from. Pressure is always 120/80, and only heart rate and oxygen vary
        /// between calls.
        /// </summary>
        void MakeMonitor(int heartRate, int oxygen)
        {
            // The InRoom guard means the room is joined only on the first call, and later calls
            // reuse it. RunUntil allows up to 10 loop steps for the offline CreateRoom to finish.
            if (!PhotonNetwork.InRoom)
            {
                PhotonNetwork.OfflineMode = true;
                PhotonNetwork.CreateRoom("F1");
                Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            }

            var data = ScriptableObject.CreateInstance<HealthData>();
            data.HeartRate = heartRate;
            data.OxygenSaturation = oxygen;
            data.SystolicArterialPressure = 120;
            data.DiastolicArterialPressure = 80;
            var patient = Inactive("Patient").AddComponent<PatientHealth>();
            patient.resetValuesOnStart = false;
            patient.data = data;

            var go = Inactive("Monitor");
            go.AddComponent<PhotonView>();
            monitor = go.AddComponent<EKGSimulation>();
            monitor.patientHealth = patient;
            monitor.ECGReading = Child<TextMeshProUGUI>(go, "ECG");
            monitor.NIBP = Child<TextMeshProUGUI>(go, "NIBP");
            monitor.OxygenSaturation = Child<TextMeshProUGUI>(go, "SpO2");
            sinus = Inactive("Normal Sinus", go.transform);
            brady = Inactive("Bradycardia", go.transform);
            vtach = Inactive("Ventricular Tachycardia", go.transform);
            // All three graphs start inactive, so any graph found active afterwards was switched
            // on by the monitor.
            Set(monitor, "NormalSinusRhythm", sinus);
            Set(monitor, "Bradycardia", brady);
            Set(monitor, "VentricularTachycardia", vtach);
            go.SetActive(true);
        }

        [Fact]
        public void AHealthyPatientShowsANormalSinusRhythmAndDriftingReadings()
        {
            MakeMonitor(75, 98);

            // 29 frames is one short of the half-second update, so no reading has been written
            // yet. A null text is treated as empty.
            EngineLoop.Run(29);
            Assert.Equal("", monitor.ECGReading.text ?? "");

            // Each step advances one half-second update of 30 frames. The heart-rate bound assumes
            // a drift of at most one beat per update, so after step+1 updates it lies within 75 ±
            // (step+1). At step 3, for example, the range is 71 to 79.
            for (int step = 0; step < 20; step++)
            {
                EngineLoop.Run(30);
                int heart = int.Parse(monitor.ECGReading.text);
                int pressure = int.Parse(monitor.NIBP.text);
                int oxygen = int.Parse(monitor.OxygenSaturation.text);
                Assert.InRange(heart, 75 - step - 1, 75 + step + 1);
                // Pressure must stay between the diastolic 80 and the systolic 120 set in
                // MakeMonitor, and oxygen must stay between 95 and 100.
                Assert.InRange(pressure, 80, 120);
                Assert.InRange(oxygen, 95, 100);
            }
            Assert.True(sinus.activeSelf);
            Assert.False(brady.activeSelf);
            Assert.False(vtach.activeSelf);
        }

        [Fact]
        public void TheRhythmFollowsHeartRateAndOxygen()
        {
            // 40 bpm with 98% oxygen must select bradycardia. 31 frames takes the monitor just
            // past its first update.
            MakeMonitor(40, 98);
            EngineLoop.Run(31);
            Assert.True(brady.activeSelf);
            Assert.False(sinus.activeSelf);

            // This second call builds a new monitor and rebinds sinus, brady and vtach, so the
            // assert checks the new monitor's graph. 130 bpm must select ventricular tachycardia.
            MakeMonitor(130, 97);
            EngineLoop.Run(31);
            Assert.True(vtach.activeSelf);
        }
    }
}
