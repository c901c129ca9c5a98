/*
 * Color-typed input and output sockets. They change only the localisation key and fallback label
 * of the generic value sockets.
 */
using UnityEngine;

namespace Pelvotia
{
    public class ColorInputSocket : AbstractValueInputSocket<Color>
    {
        public override (string, string) GetKeyAndFallbackName()
        {
            return ("pelvotia_color_input", "Color Input");
        }
    }
    
    public class ColorOutputSocket : AbstractValueOutputSocket<Color>
    {
        public override (string, string) GetKeyAndFallbackName()
        {
            return ("pelvotia_color_output", "Color Output");
        }
    }
}
