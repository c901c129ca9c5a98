/*
 * Provides numeric operations beyond basic arithmetic. They read up to four number inputs and one
 * boolean and write numOut when it is asked. Each operation lists the sockets it reads in the
 * order of its delegate's parameters. For example, ping_pong takes A as min, B as max, C as t and
 * E as smooth.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Pelvotia
{
    public class NumberOpNodeAdvanced : AbstractMultiOpNode
    {
        public NumberInputSocket numInA;
        public NumberInputSocket numInB;
        public NumberInputSocket numInC;
        public NumberInputSocket numInD;
        public LogicInputSocket boolInE;
        public NumberOutputSocket numOut;

        protected override void Start()
        {
            base.Start();
            numOut.onAsked.AddListener(DoOperation);
        }

        protected override void RegisterOperations()
        {
            // C# % keeps the sign of the dividend, so -7 % 3 gives -1, and a zero divisor gives
            // NaN.
            AddOperation("pelvotia_op_number_op_2_remainder", "remainder",
                new Func<double, double, double>((a, b) => a % b), -1,
                new[] { numInA, numInB }, numOut);
            // A and B are passed as min and max to WiringManager.Random.NextDouble.
            AddOperation("pelvotia_op_number_op_2_random", "random",
                new Func<double, double, double>(
                    (min, max) => WiringManager.Random.NextDouble(min, max)), -1, new[] { numInA, numInB }, numOut);
            AddOperation("pelvotia_op_number_op_2_sqrt", "sqrt", new Func<double, double>(Math.Sqrt),
                -1, numInA, numOut);
            AddOperation("pelvotia_op_number_op_2_abs", "abs", new Func<double, double>(Math.Abs),
                -1, numInA, numOut);
            // 1.0 / 0 gives positive infinity rather than throwing.
            AddOperation("pelvotia_op_number_op_2_reciprocal", "reciprocal", new Func<double, double>(d => 1.0 / d),
                -1, numInA, numOut);
            // D sets the number of decimal places and is truncated to int. Midpoints round away
            // from zero, so 2.5 with D = 0 gives 3 and -2.5 gives -3. Math.Round throws if the
            // digit count is below 0 or above 15.
            AddOperation("pelvotia_op_number_op_2_round", "round",
                new Func<double, double, double>((d1, d2) => Math.Round(d1, (int)d2, MidpointRounding.AwayFromZero)), -1,
                new[] { numInA, numInD }, numOut);
            AddOperation("pelvotia_op_number_op_2_round_down", "round_down", new Func<double, double>(Math.Floor),
                -1, numInA, numOut);
            AddOperation("pelvotia_op_number_op_2_round_up", "round_up", new Func<double, double>(Math.Ceiling),
                -1, numInA, numOut);
            AddOperation("pelvotia_op_number_op_2_squared", "squared", new Func<double, double>(d => d * d), -1,
                numInA, numOut);
            AddOperation("pelvotia_op_number_op_2_cubed", "cubed", new Func<double, double>(d => d * d * d), -1,
                numInA, numOut);
            AddOperation("pelvotia_op_number_op_2_exponent", "exponent", new Func<double, double, double>(Math.Pow),
                -1,
                new[] { numInA, numInB }, numOut);
            // The values pass through float, so the result has float precision. Mathf.Lerp clamps
            // t to 0..1, so A = 0, B = 10, C = 1.5 gives 10.
            AddOperation("pelvotia_op_number_op_2_lerp", "lerp",
                new Func<double, double, double, double>((a, b, t) => Mathf.Lerp((float)a, (float)b, (float)t)),
                -1,
                new[] { numInA, numInB, numInC }, numOut);
            AddOperation("pelvotia_op_number_op_2_ln", "ln", new Func<double, double>(Math.Log),
                -1, numInA, numOut);
            // Math.Log(a, b) takes B as the base, so A = 8 and B = 2 gives 3.
            AddOperation("pelvotia_op_number_op_2_log", "log", new Func<double, double, double>(Math.Log), -1,
                new[] { numInA, numInB }, numOut);
            AddOperation("pelvotia_op_number_op_2_deg_to_rad", "deg_to_rad",
                new Func<double, double>(deg => deg * Math.PI / 180d), -1, numInA, numOut);
            AddOperation("pelvotia_op_number_op_2_rad_to_deg", "rad_to_deg",
                new Func<double, double>(rad => rad * 180d / Math.PI), -1, numInA, numOut);
            AddOperation("pelvotia_op_number_op_2_ping_pong", "ping_pong",
                new Func<double, double, double, bool, double>((min, max, t, smooth) =>
                {
                    // PingPong bounces t between 0 and 1, so t = 1.25 gives 0.75.
                    var linear = Mathf.PingPong((float)t, 1f);
                    // The cosine ease maps 0.75 to 0.5 - 0.5·cos(0.75π) ≈ 0.854 and slows the
                    // motion near both ends.
                    var eased = smooth
                        ? (0.5f - 0.5f * Mathf.Cos((float)(linear * Mathf.PI)))
                        : linear;
                    // With min 0 and max 10, t = 1.25 gives 7.5 when linear or about 8.54 when
                    // smoothed.
                    return Mathf.Lerp((float)min, (float)max, eased);
                }), -1,
                new IReceiver[] { numInA, numInB, numInC, boolInE }, numOut);
        }
    }
}
