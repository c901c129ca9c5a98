/*
 * Triage tag colours; NONE sits at 0, so a default-initialized tag reads as NONE.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq; // Make sure to include Newtonsoft.Json
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Object = System.Object;

namespace BrabeMex.MassCasualty
{
    public enum TriageTag
    {
        NONE,
        GREEN, YELLOW, RED, BLACK
    }
}
