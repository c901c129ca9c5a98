/*
 * Adds a RealtimeClock to this object during toolkit initialization and hands it the inspector
 * settings. These are the mode, the three hand transforms used for analog display, the text field
 * used for digital display, and the 24-hour choice.
 */
using TMPro;
using UnityEngine;

namespace BrabeMex.CreatorToolkit
{
    /// <summary>
    /// Creator Toolkit wrapper for RealtimeClock.
    ///
    /// Adds a RealtimeClock at startup that shows the real time, either on an analog clock with hour, minute,
    /// and second hands or as the text of a digital clock.
    /// </summary>
    public class VXRL_CTK_RealtimeClock : CreatorToolkitBehaviour
    {
        public enum ClockMode
        {
            Analog,
            Digital
        }

        [SerializeField]
        private ClockMode clockMode;

        [SerializeField]
        private Transform hourHand;

        [SerializeField]
        private Transform minuteHand;

        [SerializeField]
        private Transform secondHand;

        [SerializeField]
        private TMP_Text digitalText;

        [SerializeField]
        private bool use24HourTime;

        public override int InitializationOrder => 100;

        protected override void OnInitializeToolkit()
        {
            RealtimeClock clock = gameObject.AddComponent<RealtimeClock>();
            // The enum is cast by its underlying value (Analog 0, Digital 1), so
            // RealtimeClock.ClockMode must give those values the same meaning.
            clock.SetUpForCreatorToolkit((RealtimeClock.ClockMode)clockMode, hourHand, minuteHand, secondHand, digitalText, use24HourTime);
        }
    }
}
