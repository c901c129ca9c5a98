/*
 * Serializable record of one bleed: a free-text location plus a severity, where STOPPED follows
 * the four escalating grades from MILD to LIFE_THREATENING.
 */
using System;
using UnityEngine;
using BrabeMex.GlobalVariables;

namespace BrabeMex.MassCasualty
{
    [Serializable]
    public class Bleeding
    {
        public enum Severity
        {
            MILD = 0,
            MODERATE = 1,
            SEVERE = 2,
            LIFE_THREATENING = 3,
            STOPPED = 4
        }
        public string location;
        public Severity severity;
    }
}
