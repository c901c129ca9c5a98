/*
 * Sends the ambulance away with the patients in its three seats and brings it back after a timed
 * trip. Send records a Trip, starts the required Timer with ambulanceTravelTime, shows the
 * countdown canvas and empties the seats. The Timer's update event drives UpdateSlider, and its
 * finish event calls Return, which unhooks both listeners, plays the return animation and hides
 * the canvas. Busy stays true until OnReturned is called, not when the timer ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BrabeMex.MassCasualty
{
    [RequireComponent(typeof(Timer))]
    public class Ambulance : MonoBehaviour
    {
        public bool Busy => busy;

        private bool busy;

        [SerializeField]
        private float ambulanceTravelTime = 300f;
        private Animator anim;
        private Timer timer;

        [SerializeField] private CanvasGroup ambulanceReturnCanvas;
        [SerializeField] private UnityEngine.UI.Image ambulanceReturnSlider;
        [SerializeField] private TextMeshProUGUI tmpTime;
        System.TimeSpan t;

        public void SetAmbulanceTravelTime(float val) {
            ambulanceTravelTime = val;
        }

        public List<Trip> trips = new List<Trip>();

        /// <summary>
        /// A trip's constructor links each non-null victim back to the trip through victim.trip.
        /// </summary>
        public class Trip
        {
                public Victim victim1;
                public Victim victim2;
                public Victim yellowVictim;
                public float timeStamp;
                public int tripNumber;

                public Trip(Victim v1, Victim v2, Victim _yellowVictim, float _time, int _tripNumber) {
                    victim1 = v1;
                    victim2 = v2;
                    yellowVictim = _yellowVictim;
                    timeStamp = _time;
                    tripNumber = _tripNumber;
                    if (victim1 != null)
                        victim1.trip = this;
                    if (victim2 != null)
                        victim2.trip = this;
                    if (yellowVictim != null)
                        yellowVictim.trip = this;
                }
        }

        public Animator GetAnim => anim;

        void Awake()
        {
            timer = GetComponent<Timer>();
            anim = GetComponent<Animator>();
        }

        void Start()
        {
            // Hides the countdown canvas at once with a zero-length fade.
            ambulanceReturnCanvas.LeanAlpha(0, 0);
        }

        public void Send()
        {
            anim.SetTrigger("leave");
            timer.SetTimerDurationInSeconds(ambulanceTravelTime);
            timer.onTimerUpdate.AddListener(UpdateSlider);
            // Return removes both listeners, so repeated Send calls do not stack subscriptions.
            timer.OnTimerFinished += Return;
            timer.StartTimer();
            ambulanceReturnCanvas.LeanAlpha(1, 1);
            busy = true;
            t = System.TimeSpan.FromSeconds(timer.TimeRemaining);

            //INSERT A TRIP HERE
            Trip trip = new Trip(SimulationInstance.Instance.ambulanceSeats[0].GetVictim, SimulationInstance.Instance.ambulanceSeats[1].GetVictim, SimulationInstance.Instance.yellowAmbulanceSeat.GetVictim, SimulationInstance.Instance.GetCurrentSimTime, trips.Count + 1);
            // The trip holds the victims of the two ambulance seats and the yellow seat, plus the
            // current simulation time. Trip numbers start at 1, so the third Send gets number 3.
            trips.Add(trip);

            //Shady fix to make patient invisible
            VictimPlace place = SimulationInstance.Instance.ambulanceSeats[0];
            Victim victim = place.GetVictim;

            if(victim != null)
            {
                place.Remove(victim);
                victim.transform.position = new Vector3(1000, 0, 1000);

                // Each seated victim is removed from its place, moved far from the scene and sent
                // an Exit interaction. The second seat and the yellow seat are handled the same
                // way below.
                victim.Interact("",SimulationEvent.Type.Exit);
            }

            place = SimulationInstance.Instance.ambulanceSeats[1];
            victim = place.GetVictim;

            if (victim != null)
            {
                place.Remove(victim);
                victim.transform.position = new Vector3(1000, 0, 1000);

                victim.Interact("", SimulationEvent.Type.Exit);
            }

            place = SimulationInstance.Instance.yellowAmbulanceSeat;
            victim = place.GetVictim;

            if (victim != null)
            {
                place.Remove(victim);
                victim.transform.position = new Vector3(1000, 0, 1000);

                victim.Interact("", SimulationEvent.Type.Exit);
            }
        }
        void Return()
        {
            timer.OnTimerFinished -= Return;
            timer.onTimerUpdate.RemoveListener(UpdateSlider);
            anim.SetTrigger("return");
            ambulanceReturnCanvas.LeanAlpha(0, 1);
        }
        public void OnReturned()
        {
            // Because busy is cleared here rather than in Return, the ambulance stays unavailable
            // until OnReturned is called.
            busy = false;
            NotificationManager.Instance.Message("The ambulance has returned");
        }

        private void UpdateSlider(float timeRemaining)
        {
            ambulanceReturnSlider.fillAmount = 1f - timeRemaining;
            t = System.TimeSpan.FromSeconds(timer.TimeRemaining);
            // TimeSpan.Minutes and Seconds are components, not totals. 125 seconds shows as
            // 02m:05s, and 3700 seconds shows as 01m:40s because the hour is dropped.
            tmpTime.text = string.Format("{0:D2}m:{1:D2}s", t.Minutes, t.Seconds);
        }
    }
}
