/*
 * Tests the CPR trainer. It wires a CPR_Manager's readouts and end event, and a Button_3d whose
 * press adds to the manager's count. Presses are simulated by a palm collider entering and leaving
 * the button on chosen frames. Each loop step is one tick at 60 a second, so the press interval in
 * frames sets the compression rate the manager reads.
 */
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The CPR trainer: chest compressions on the 3D button, the rate read every two seconds and
    // shown green inside the 95-125 per minute band, and the results after 30 compressions.
    public class CprTests : HealthSafetyRun
    {
        CPR_Manager manager;
        Button_3d chest;
        Collider palm;
        /// <summary>
        /// Counts end event calls, so a test can check the session ends exactly once.
        /// </summary>
        int ended;

        void MakeTrainer()
        {
            var go = Inactive("CPR");
            manager = go.AddComponent<CPR_Manager>();
            manager.Rate_Number = Child<TextMeshProUGUI>(go, "Rate");
            manager.Count_Number = Child<TextMeshProUGUI>(go, "Count");
            manager.Time_Number = Child<TextMeshProUGUI>(go, "Time");
            manager.Debug_Display = Child<TextMeshProUGUI>(go, "Debug");
            manager.AVG_Rate = Child<TextMeshProUGUI>(go, "Average");
            manager.Total_Count = Child<TextMeshProUGUI>(go, "Total Count");
            manager.Total_Time = Child<TextMeshProUGUI>(go, "Total Time");
            manager.EndEvents = new UnityEngine.Events.UnityEvent();
            manager.EndEvents.AddListener(() => ended++);

            chest = new GameObject("Chest").AddComponent<Button_3d>();
            // The button's press is the only thing that feeds the manager's count.
            chest.onPressed.AddListener(manager.AddToPressCount);
            manager.ButtonRef = chest;
            go.SetActive(true);

            palm = new GameObject("Palm").AddComponent<SphereCollider>();
            EngineLoop.Run(1);
            // The session is started only after one frame has run with everything active.
            manager.StartCPR();
        }

        // Compresses the chest every `interval` frames (60 a second), the first half an interval in,
        // for `frames` frames.
        void Compress(int interval, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // With an interval of 30, presses fall on frames 15, 45, 75 and so on, which is
                // two a second.
                if (i % interval == interval / 2)
                {
                    chest.SendMessage("OnTriggerEnter", palm);
                    chest.SendMessage("OnTriggerExit", palm);
                }
                EngineLoop.Tick();
            }
        }

        [Fact]
        public void ThirtyCompressionsInTheBandEndTheSession()
        {
            MakeTrainer();

            // Over 121 frames, presses land at 15, 45, 75 and 105. The two-second reading gives 4
            // × 30 = 120 a minute, inside the band, so the readout is green.
            Compress(30, 121);
            Assert.Equal("120", manager.Rate_Number.text);
            Assert.Equal(new Color(0, 1, 0, 1), manager.Rate_Number.color);

            // Another 780 frames add presses at 15 through 765, which is 26 more, reaching 30 in
            // total. That ends the session at 15 seconds.
            Compress(30, 780);
            Assert.Equal(30, chest.totalCompressions);
            Assert.Equal(1, ended);
            Assert.Equal("30", manager.Total_Count.text);
            Assert.Equal("00:15", manager.Total_Time.text);
            // The average takes the compressions of the last two-second reading: 28 in 15 s.
            Assert.Equal("112", manager.AVG_Rate.text);

            // Pressing on after the end must not raise the end event a second time.
            Compress(30, 240);
            Assert.Equal(1, ended);
        }

        [Fact]
        public void RatesOutsideTheBandReadRed()
        {
            MakeTrainer();

            // An interval of 40 gives presses at 20, 60 and 100, so 3 × 30 = 90, below the band.
            // An interval of 24 gives five presses in 120 frames, so 150, above the band.
            Compress(40, 121);
            Assert.Equal("90", manager.Rate_Number.text);
            Assert.Equal(new Color(1, 0, 0, 1), manager.Rate_Number.color);

            Compress(24, 120);
            Assert.Equal("150", manager.Rate_Number.text);
            Assert.Equal(new Color(1, 0, 0, 1), manager.Rate_Number.color);
        }
    }
}
