/*
 * Holds what can be observed on a victim as inspector-set data: a medical alert device, bleeding
 * sites, fractures, vitals and the status of each cranial nerve.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

namespace BrabeMex.MassCasualty
{
    public class VictimObservation : UnityEngine.MonoBehaviour
    {
        public MedicalAlertDevice medicalAlertDevice;
        public List<BleedingSite> bleedingSites;
        public List<Fracture> fractures;
        public Vitals vitals;
        public CranialNerves cranialNerves;

        /// <summary>
        /// Serializable so the nerve statuses appear in the inspector. The third, fourth and sixth
        /// nerves share a single status field.
        /// </summary>
        [System.Serializable]
        public class CranialNerves
        {
            public CranialNerveStatus first;
            public CranialNerveStatus second;
            public CranialNerveStatus thirdFourthSixth;
            public CranialNerveStatus fifth;
            public CranialNerveStatus seventh;
            public CranialNerveStatus eighth;
            public CranialNerveStatus ninth;
            public CranialNerveStatus tenth;
            public CranialNerveStatus eleventh;
            public CranialNerveStatus twelth;
        }

        public void ActivateObservation()
        {
        }

        public void DeactiveObservation()
        {
        }
    }
}
