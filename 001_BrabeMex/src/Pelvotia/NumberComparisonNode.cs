/*
 * Compares the numbers on sockets a and b and writes the boolean result to boolOut when it is
 * asked. Each comparison is a registered operation that runs through the base class's DoOperation.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Pelvotia
{
    public class NumberComparisonNode : AbstractMultiOpNode
    {
        /// <summary>
        /// Tolerance for equal and not_equal. Values count as equal when they differ by less than
        /// 1e-9, so 0.1 + 0.2 equals 0.3 here even though the two doubles differ slightly.
        /// </summary>
        private const double EPS = 1e-9;
        public NumberInputSocket a;
        public NumberInputSocket b;
        public LogicOutputSocket boolOut;

        protected override void Start()
        {
            base.Start();
            boolOut.onAsked.AddListener(DoOperation);
        }

        protected override void RegisterOperations()
        {
            AddOperation("pelvotia_op_number_compare_equal", "equal",
                new Func<double, double, bool>((d, d1) => Math.Abs(d - d1) < EPS), -1, new IReceiver[] { a, b },
                boolOut);

            // not_equal is the exact complement of equal: it is true when the difference is at
            // least EPS.
            AddOperation("pelvotia_op_number_compare_not_equal", "not_equal",
                new Func<double, double, bool>((d, d1) => Math.Abs(d - d1) >= EPS), -1, new IReceiver[] { a, b },
                boolOut);

            // The ordering comparisons compare exactly, with no EPS tolerance.
            AddOperation("pelvotia_op_number_compare_greater", "greater", new Func<double, double, bool>((d, d1) => d > d1), -1, new IReceiver[] { a, b },
                boolOut);

            AddOperation("pelvotia_op_number_compare_less", "less", new Func<double, double, bool>((d, d1) => d < d1), -1, new IReceiver[] { a, b },
                boolOut);

            AddOperation("pelvotia_op_number_compare_greater_or_equal", "greater_or_equal",
                new Func<double, double, bool>((d, d1) => d >= d1), -1, new IReceiver[] { a, b }, boolOut);
            AddOperation("pelvotia_op_number_compare_less_or_equal", "less_or_equal",
                new Func<double, double, bool>((d, d1) => d <= d1), -1, new IReceiver[] { a, b }, boolOut);

            // positive and negative read only a, and an input of zero gives false for both.
            AddOperation("pelvotia_op_number_compare_positive", "positive", new Func<double, bool>(d => d > 0), -1, a,
                boolOut);
            AddOperation("pelvotia_op_number_compare_negative", "negative", new Func<double, bool>(d => d < 0), -1, a,
                boolOut);
        }
    }
}
