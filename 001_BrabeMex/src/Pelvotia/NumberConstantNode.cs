/*
 * Provides fixed numeric constants on numOut. Each constant is an operation with no inputs,
 * evaluated by DoOperation when numOut is asked.
 */
using System;
using UnityEngine;

namespace Pelvotia
{
    public class NumberConstantNode : AbstractMultiOpNode
    {
        public NumberOutputSocket numOut;

        protected override void Start()
        {
            base.Start();
            numOut.onAsked.AddListener(DoOperation);
        }

        protected override void RegisterOperations()
        {
            // Every constant passes null as its receivers because it reads no socket.
            AddOperation("pelvotia_op_number_const_pi", "pi", new Func<double> (() => Math.PI), -1, null, numOut);
            AddOperation("pelvotia_op_number_const_sqrt2", "sqrt2",  new Func<double>(() => Math.Sqrt(2.0)), -1, null, numOut);
            // tau is computed as twice Math.PI.
            AddOperation("pelvotia_op_number_const_tau", "tau",  new Func<double> (() => Math.PI * 2.0), -1, null, numOut);
            AddOperation("pelvotia_op_number_const_e", "e", new Func<double> (() => Math.E), -1, null, numOut);
            // golden and euler_const are literal values, while pi, sqrt2, tau and e come from
            // System.Math.
            AddOperation("pelvotia_op_number_const_golden", "golden", new Func<double> (() => 1.6180339887498948482), -1, null, numOut);
            AddOperation("pelvotia_op_number_const_euler_const", "euler_const", new Func<double> (() => 0.5772156649015328606), -1, null, numOut);
            AddOperation("pelvotia_op_number_const_light", "light", 
                new Func<double>(() => 299792458.0), -1, null, numOut);
        }
    }
}
