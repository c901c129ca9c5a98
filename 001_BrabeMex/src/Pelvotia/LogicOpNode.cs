/*
 * Offers boolean operations on one node, each registered with a key, a short name, a delegate and
 * the sockets it reads and writes. When boolOut is asked for a value, DoOperation from the base
 * class evaluates the operation.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Pelvotia
{
    public class LogicOpNode : AbstractMultiOpNode
    {
        public LogicInputSocket boolInA;
        public LogicInputSocket boolInB;
        public LogicOutputSocket boolOut;

        protected override void Start()
        {
            base.Start();
            boolOut.onAsked.AddListener(DoOperation);
        }

        protected override void RegisterOperations()
        {
            // true and false read no input, so null is passed for the receivers.
            AddOperation("common_true", "true", new Func<bool>(() => true), -1, null, boolOut);
            AddOperation("common_false", "false", new Func<bool>(() => false), -1, null, boolOut);
            // not reads only boolInA, and boolInB is ignored.
            AddOperation("pelvotia_op_logic_op_not", "not", new Func<bool, bool>(b => !b), -1, boolInA, boolOut);
            AddOperation("pelvotia_op_logic_op_and", "and", new Func<bool, bool, bool>((a, b) => a && b), -1,
                new[] { boolInA, boolInB }, boolOut);
            AddOperation("pelvotia_op_logic_op_nor", "nor", new Func<bool, bool, bool>((a, b) => !(a || b)), -1,
                new[] { boolInA, boolInB }, boolOut);
            AddOperation("pelvotia_op_logic_op_or", "or", new Func<bool, bool, bool>((a, b) => a || b), -1,
                new[] { boolInA, boolInB }, boolOut);
            AddOperation("pelvotia_op_logic_op_nand", "nand", new Func<bool, bool, bool>((a, b) => !(a && b)), -1,
                new[] { boolInA, boolInB }, boolOut);
            // xnor is true when both inputs match. For A = true and B = false it gives false,
            // while xor gives true, nand gives true and nor gives false.
            AddOperation("pelvotia_op_logic_op_xnor", "xnor", new Func<bool, bool, bool>((a, b) => a == b), -1,
                new[] { boolInA, boolInB }, boolOut);
            AddOperation("pelvotia_op_logic_op_xor", "xor", new Func<bool, bool, bool>((a, b) => a ^ b), -1,
                new[] { boolInA, boolInB }, boolOut);
        }
    }
}
