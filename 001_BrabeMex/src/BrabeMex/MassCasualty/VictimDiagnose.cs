/*
 * Stores diagnosis records on a MonoBehaviour as a list, each record being a plain
 * string-to-string map.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace BrabeMex.MassCasualty
{
    public class VictimDiagnose : MonoBehaviour
    {
        public List<DiagnosisInstance> diagnosisInstances = new List<DiagnosisInstance>();

        public class DiagnosisInstance
        {
            public Dictionary<string, string> map = new Dictionary<string, string>();
        }
    }
}
