/*
 * Builds the scale, thermometer, two beat counters and the clipboard in one test, and wires the
 * clipboard to all of them. It then weighs a dog body, takes and sets a temperature, counts beats
 * and reveals three readings. The texts the clipboard writes match what each instrument shows at
 * reveal time, so every instrument is settled first. The asserts check each text and its
 * maxVisibleCharacters, which is how the writing out is seen.
 */
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The dog exam: the scale settles on the dog's weight, the thermometer shows dots while it
    // reads, the beats counted over fifteen seconds give the heart rate, and the clipboard writes
    // each reading out a character at a time.
    public class VetExamTests : HealthSafetyRun
    {
        [Fact]
        public void TheClipboardWritesTheDogsReadings()
        {
            // Each part is built inactive and activated only after its fields are set, so its
            // start-up code finds them filled.
            var scaleGo = Inactive("Scale");
            var scale = scaleGo.AddComponent<WeighingScale>();
            var scaleDisplay = Child<TextMeshProUGUI>(scaleGo, "Display");
            Set(scale, "weightText", scaleDisplay);
            scaleGo.SetActive(true);

            var thermGo = Inactive("Thermometer");
            var therm = thermGo.AddComponent<VetThermometer>();
            var thermDisplay = Child<TextMeshPro>(thermGo, "Display");
            Set(therm, "temperatureText", thermDisplay);
            thermGo.SetActive(true);

            // Both counters end at 60, but only the beats are counted up, and the breaths reading
            // is never revealed.
            var beats = new GameObject("Beats").AddComponent<SimpleIntCounter>();
            beats.endValue = 60;
            var breaths = new GameObject("Breaths").AddComponent<SimpleIntCounter>();
            breaths.endValue = 60;

            var boardGo = Inactive("Clipboard");
            var board = boardGo.AddComponent<VetExamClipboard>();
            board.scale = scale;
            board.weightText = Child<TextMeshProUGUI>(boardGo, "Weight");
            board.temperatureText = Child<TextMeshProUGUI>(boardGo, "Temperature");
            board.heartRateText = Child<TextMeshProUGUI>(boardGo, "Heart Rate");
            board.respirationRateText = Child<TextMeshProUGUI>(boardGo, "Respiration");
            Set(board, "therm", therm);
            Set(board, "writingSoundSource", boardGo.AddComponent<AudioSource>());
            Set(board, "beatsInTime", beats);
            Set(board, "breathsInTime", breaths);
            boardGo.SetActive(true);
            EngineLoop.Run(1);
            // Before any reveal the clipboard keeps every line hidden, with no characters visible.
            Assert.Equal(0, board.weightText.maxVisibleCharacters);

            var dog = new GameObject("Dog").AddComponent<Rigidbody>();
            dog.mass = 22f;
            scale.EnterScale(dog);
            EngineLoop.Run(60);
            // The mass of 22 shows as "22.0": once it settles over the sixty frames, the scale
            // writes the mass with one decimal.
            Assert.Equal("22.0", scaleDisplay.text);

            OnLoop(therm.StartTakingTemp);
            Assert.Equal(".", thermDisplay.text);
            // The dots grow while the reading runs: one dot at the start, two after 35 more
            // frames.
            EngineLoop.Run(35);
            Assert.Equal("..", thermDisplay.text);
            OnLoop(therm.StopTakingTemp);
            // Set after stopping, 101.26 is rounded to one decimal as 101.3 and prefixed with a
            // TextMeshPro monospace tag.
            therm.SetTemperature(101.26f);
            EngineLoop.Run(60);
            Assert.Equal("<mspace=3>101.3", thermDisplay.text);

            // Twenty beats are counted in the fifteen-second window.
            for (int i = 0; i < 20; i++) beats.CountUp();
            OnLoop(board.RevealWeight);
            OnLoop(board.RevealTemperature);
            OnLoop(board.RevealHeartRate);
            Assert.Equal("22.0 lbs", board.weightText.text);
            Assert.Equal("101.3 °F", board.temperatureText.text);
            // The count is scaled to a minute by four: 20 x 4 = 80.
            Assert.Equal("20 x 4 = 80 bpm", board.heartRateText.text);
            // Right after the reveal, only the first one to three characters are showing.
            Assert.InRange(board.heartRateText.maxVisibleCharacters, 1, 3);
            EngineLoop.Run(60 * 3);
            // Three seconds later every revealed line is fully written, while the respiration
            // line, never revealed, still shows nothing.
            Assert.Equal(board.heartRateText.text.Length, board.heartRateText.maxVisibleCharacters);
            Assert.Equal(board.weightText.text.Length, board.weightText.maxVisibleCharacters);
            Assert.Equal(0, board.respirationRateText.maxVisibleCharacters);
        }
    }
}
