using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq; // Make sure to include Newtonsoft.Json
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Object = System.Object;

namespace BrabeMex.MassCasualty
{
    public enum BalanceStatus { Normal, UnableToStand, UnableToStandWithEyesClosed, NotAssessable } // enum that holds whether a patient is able to stand and whether they stumble or not

    public enum CranialNerveStatus { Normal, Damaged }

    /// <summary>
    /// NONE is last, so the default value 0 is HOME, not NONE.
    /// </summary>
    public enum Location { HOME, TRIAGE, AMBULANCE, PATIENT_WAITING_AREA, EMT_WAITING_AREA, LAW_ENFORCEMENT, NONE, RED_SEATS }

    public enum NauseaStatus { None, Mild, Vomit, NotAssessable }

    /// <summary>
    /// Has a single member, so every value of this type is Normal.
    /// </summary>
    public enum NeuroStatus { Normal }

    public enum VisionStatus { Normal, Blurry, UnableToSee, LightHurts, NotAssessable }
}
