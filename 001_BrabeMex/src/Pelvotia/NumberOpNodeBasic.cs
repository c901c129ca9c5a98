/*
 * Applies basic arithmetic to numInA and numInB and writes numOut when it is asked. Each operation
 * is registered with the sockets it reads and is evaluated through DoOperation.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Pelvotia
{
    public class NumberOpNodeBasic : AbstractMultiOpNode
    {
        public NumberInputSocket numInA;
        public NumberInputSocket numInB;
        public NumberOutputSocket numOut;

        protected override void Start()
        {
            base.Start();
            numOut.onAsked.AddListener(DoOperation);
        }

        protected override void RegisterOperations()
        {
            AddOperation("pelvotia_op_number_op_1_add", "add", new Func<double, double, double>((a, b) => a + b),
                -1, new[] { numInA, numInB }, numOut);
            AddOperation("pelvotia_op_number_op_1_subtract", "subtract", new Func<double, double, double>((a, b) => a - b),
                -1, new[] { numInA, numInB }, numOut);
            AddOperation("pelvotia_op_number_op_1_multiply", "multiply", new Func<double, double, double>((a, b) => a * b),
                -1, new[] { numInA, numInB }, numOut);
            // Division follows double rules: a nonzero A over zero gives infinity and 0/0 gives
            // NaN, with no exception.
            AddOperation("pelvotia_op_number_op_1_divide", "divide", new Func<double, double, double>((a, b) => a / b),
                -1, new[] { numInA, numInB }, numOut);
            AddOperation("pelvotia_op_number_op_1_min", "min", new Func<double, double, double>(Math.Min),
                -1, new[] { numInA, numInB }, numOut);
            AddOperation("pelvotia_op_number_op_1_max", "max", new Func<double, double, double>(Math.Max),
                -1, new[] { numInA, numInB }, numOut);
            // sign reads only numInA. Math.Sign returns -1, 0 or 1 as an int, which is widened to
            // double, and it throws ArithmeticException for NaN.
            AddOperation("pelvotia_op_number_op_1_sign", "sign", new Func<double, double>(d => Math.Sign(d)),
                -1, numInA, numOut);
        }
    }
}
