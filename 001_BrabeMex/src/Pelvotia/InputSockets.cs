/*
 * Defines the concrete socket types for bool, double, IReferenceable, SelectionBubble, string and
 * Vector3 values, each deriving from the generic input or output base class for its value type.
 * Each type only overrides GetKeyAndFallbackName, returning a key and a readable fallback name.
 * Every key starts with "pelvotia_" and ends in "_input" or "_output", matching the base class it
 * derives from.
 */
using CreatorSpace;
using UnityEngine;

namespace Pelvotia
{
    /// <summary>
    /// Carries bool values; this file defines no input counterpart for bool, and its key uses
    /// "bool" rather than the class name.
    /// </summary>
    public class LogicOutputSocket : AbstractValueOutputSocket<bool>
    {
        /// <summary>
        /// The first tuple item is the key and the second is the fallback name, in the order the
        /// tuple declares.
        /// </summary>
        public override (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_bool_output", "True/False Output");
        }
    }

    public class NumberInputSocket : AbstractValueInputSocket<double>
    {
        public override (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_number_input", "Number Input");
        }
    }

    public class NumberOutputSocket : AbstractValueOutputSocket<double>
    {
        public override (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_number_output", "Number Output");
        }
    }

    /// <summary>
    /// Carries IReferenceable values, and its key and fallback name describe these as nodes.
    /// </summary>
    public class ReferenceInputSocket : AbstractValueInputSocket<IReferenceable>
    {
        public override (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_node_input", "Node Input");
        }
    }

    public class ReferenceOutputSocket : AbstractValueOutputSocket<IReferenceable>
    {
        public override (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_node_output", "Node Output");
        }
    }

    /// <summary>
    /// Carries SelectionBubble values; its key and name call them spawnables.
    /// </summary>
    public class SpawnableInputSocket : AbstractValueInputSocket<SelectionBubble>
    {
        public override (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_spawnable_input", "Spawnable Input");
        }
    }

    public class SpawnableOutputSocket : AbstractValueOutputSocket<SelectionBubble>
    {
        public override (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_spawnable_output", "Spawnable Output");
        }
    }

    public class TextInputSocket : AbstractValueInputSocket<string>
    {
        public override (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_text_input", "Text Input");
        }
    }

    public class TextOutputSocket : AbstractValueOutputSocket<string>
    {
        public override (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_text_output", "Text Output");
        }
    }

    /// <summary>
    /// Carries Unity Vector3 values, which is the only reason this file imports UnityEngine.
    /// </summary>
    public class VectorInputSocket : AbstractValueInputSocket<Vector3>
    {
        public override (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_vector_input", "Vector Input");
        }
    }

    public class VectorOutputSocket : AbstractValueOutputSocket<Vector3>
    {
        public override (string key, string fallbackName) GetKeyAndFallbackName()
        {
            return ("pelvotia_vector_output", "Vector Output");
        }
    }
}
