/*
 * Applies one trigonometric or hyperbolic function from System.Math to input and writes the result
 * to output when it is asked. All operations read the single input socket.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Pelvotia
{
    public class NumberOpNodeTrig : AbstractMultiOpNode
    {
        public NumberInputSocket input;
        public NumberOutputSocket output;

        protected override void Start()
        {
            base.Start();
            output.onAsked.AddListener(DoOperation);
        }

        protected override void RegisterOperations()
        {
            // Angles are in radians, so an input of π/2 gives a sin of 1.
            AddOperation("pelvotia_op_number_trig_sin", "sin", new Func<double, double>(Math.Sin), -1, input, output);
            AddOperation("pelvotia_op_number_trig_cos", "cos", new Func<double, double>(Math.Cos), -1, input, output);
            AddOperation("pelvotia_op_number_trig_tan", "tan", new Func<double, double>(Math.Tan), -1, input, output);
            // asin and acos return NaN for inputs outside -1..1.
            AddOperation("pelvotia_op_number_trig_asin", "asin", new Func<double, double>(Math.Asin), -1, input, output);
            AddOperation("pelvotia_op_number_trig_acos", "acos", new Func<double, double>(Math.Acos), -1, input, output);
            AddOperation("pelvotia_op_number_trig_atan", "atan", new Func<double, double>(Math.Atan), -1, input, output);
            AddOperation("pelvotia_op_number_trig_sinh", "sinh", new Func<double, double>(Math.Sinh), -1, input, output);
            AddOperation("pelvotia_op_number_trig_cosh", "cosh", new Func<double, double>(Math.Cosh), -1, input, output);
            // tanh output always lies between -1 and 1.
            AddOperation("pelvotia_op_number_trig_tanh", "tanh", new Func<double, double>(Math.Tanh), -1, input, output);
            AddOperation("pelvotia_op_number_trig_asinh", "asinh", new Func<double, double>(Math.Asinh), -1, input, output);
            // acosh returns NaN below 1. atanh returns NaN outside -1..1 and infinity at ±1.
            AddOperation("pelvotia_op_number_trig_acosh", "acosh", new Func<double, double>(Math.Acosh), -1, input, output);
            AddOperation("pelvotia_op_number_trig_atanh", "atanh", new Func<double, double>(Math.Atanh), -1, input, output);
        }
    }
}
