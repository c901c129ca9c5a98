using UnityEngine;
using NaughtyAttributes;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Debug = UnityEngine.Debug;
using Newtonsoft.Json;

namespace BrabeMex.MassCasualty
{
    // Tracking of condition status of
    // each victim (asthma, anaphylaxis, etc...)
    public class VictimCondition
    {
    }

    /// <summary>
    /// Carries no fields of its own; it exists only as a distinct type, used for the fracture lists
    /// on observations.
    /// </summary>
    public class Fracture : VictimCondition
    {
    }
}
