/*
 * A boolean input socket whose only change is its localisation key and label.
 */
using UnityEngine;

namespace Pelvotia
{
    public class LogicInputSocket : AbstractValueInputSocket<bool>
    {
        public override (string, string) GetKeyAndFallbackName()
        {
            return ("pelvotia_bool_input", "True/False Input");
        }
    }
}
