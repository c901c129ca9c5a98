/*
 * Vector node with basic arithmetic, distance and component conversions, selected through
 * AbstractMultiOpNode. Every output socket calls DoOperation when read, so the active operation is
 * evaluated lazily for whichever output a wire pulls from. Vector-and-vector operations work per
 * component. The scalar variants combine each component with a single number from numIn.
 */
using System;
using UnityEngine;


namespace Pelvotia
{
    public class VectorOpNodeBasic : AbstractMultiOpNode
    {
        public VectorInputSocket vecInA;
        public VectorInputSocket vecInB;
        public NumberInputSocket numInX;
        public NumberInputSocket numInY;
        public NumberInputSocket numInZ;
        public NumberInputSocket numIn;
        public VectorOutputSocket vecOut;
        public NumberOutputSocket numOutX;
        public NumberOutputSocket numOutY;
        public NumberOutputSocket numOutZ;
        public NumberOutputSocket numOut;

        protected override void Start()
        {
            base.Start();

            // All five outputs are hooked because different operations write to different sockets.
            // One entry fills three number outputs at once.
            numOutX.onAsked.AddListener(DoOperation);
            numOutY.onAsked.AddListener(DoOperation);
            numOutZ.onAsked.AddListener(DoOperation);
            numOut.onAsked.AddListener(DoOperation);

            vecOut.onAsked.AddListener(DoOperation);
        }

        /// <summary>
        /// The three-number entry builds a vector for vecOut. The single-vector entry returns a
        /// three-element array paired with the X, Y and Z output sockets in that order.
        /// </summary>
        protected override void RegisterOperations()
        {
            // Operations that take in multiple numbers and outputs a vector
            AddOperation("pelvotia_op_vector_op_1_vector_to_xyz", "vector_to_xyz",
                new Func<double, double, double, Vector3>((double a, double b, double c) => new Vector3((float)a, (float)b, (float)c)), -1,
                new IReceiver[] { numInX, numInY, numInZ }, vecOut);
            // Operations that take in a vector and outputs multiple numbers
            AddOperation("pelvotia_op_vector_op_1_xyz_to_vector", "xyz_to_vector",
                new Func<Vector3, double[]>((Vector3 vector3) => new double[] { vector3.x, vector3.y, vector3.z }), -1, vecInA, new ISender[]
                {
                    numOutX, numOutY, numOutZ
                });

            // Operations that take in two Vector3's and outputs a number
            AddOperation("pelvotia_op_vector_op_1_distance", "distance",
                new Func<Vector3, Vector3, double>((Vector3 vector3A, Vector3 vector3B) => Vector3.Distance(vector3A, vector3B)), -1,
                new IReceiver[] { vecInA, vecInB },
                numOut);
            // Same as distance without the square root, so (0, 0, 0) and (1, 2, 2) give 9 where
            // distance gives 3.
            AddOperation("pelvotia_op_vector_op_1_distance_squared", "distance_squared",
                new Func<Vector3, Vector3, double>((Vector3 a, Vector3 b) => (a - b).sqrMagnitude), -1, new IReceiver[] { vecInA, vecInB },
                numOut);

            // Operations that take two Vector3's and assume no rules about the floats
            AddOperation("pelvotia_op_vector_op_1_add", "add", new Func<Vector3, Vector3, Vector3>((Vector3 a, Vector3 b) => a + b), -1,
                new IReceiver[] { vecInA, vecInB }, vecOut);
            // Computes A minus B, so swapping the input wires negates the result.
            AddOperation("pelvotia_op_vector_op_1_subtract", "subtract", new Func<Vector3, Vector3, Vector3>((Vector3 a, Vector3 b) => a - b), -1,
                new IReceiver[] { vecInA, vecInB }, vecOut);
            // Vector3.Scale multiplies per component, so (1, 2, 3) and (2, 0, 1) give (2, 0, 3).
            AddOperation("pelvotia_op_vector_op_1_multiply", "multiply", new Func<Vector3, Vector3, Vector3>(Vector3.Scale), -1,
                new IReceiver[] { vecInA, vecInB },
                vecOut);
            // Divides per component, so (4, 6, 8) divided by (2, 3, 4) gives (2, 2, 2).
            AddOperation("pelvotia_op_vector_op_1_divide", "divide",
                new Func<Vector3, Vector3, Vector3>((Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z)), -1,
                new IReceiver[] { vecInA, vecInB }, vecOut);

            // Other operations that single output
            AddOperation("pelvotia_op_vector_op_1_length", "length", new Func<Vector3, double>((Vector3 vector3) => vector3.magnitude), -1, vecInA,
                numOut);

            // Operations with scalar variants
            AddOperation("pelvotia_op_vector_op_1_add_2", "add_2",
                new Func<Vector3, double, Vector3>((Vector3 a, double d) => new Vector3((float)(a.x + d), (float)(a.y + d), (float)(a.z + d))), -1,
                new IReceiver[] { vecInA, numIn }, vecOut);
            // The number is added or subtracted in double precision before narrowing to float. For
            // example, (1, 2, 3) minus 0.5 gives (0.5, 1.5, 2.5).
            AddOperation("pelvotia_op_vector_op_1_subtract_2", "subtract_2",
                new Func<Vector3, double, Vector3>((Vector3 a, double d) => new Vector3((float)(a.x - d), (float)(a.y - d), (float)(a.z - d))), -1,
                new IReceiver[] { vecInA, numIn }, vecOut);
            // Narrows the number to float first, then scales every component, so (1, 2, 3) times 2
            // gives (2, 4, 6).
            AddOperation("pelvotia_op_vector_op_1_multiply_2", "multiply_2", new Func<Vector3, double, Vector3>((Vector3 vector3, double d) => vector3 * (float)d), -1, new IReceiver[] { vecInA, numIn }, vecOut);
            // Divides every component by the narrowed number, so (2, 4, 6) divided by 2 gives (1,
            // 2, 3).
            AddOperation("pelvotia_op_vector_op_1_divide_2", "divide_2", new Func<Vector3, double, Vector3>((Vector3 vector3, double d) => vector3 / (float)d), -1, new IReceiver[] { vecInA, numIn }, vecOut);
        }
    }
}
