/*
 * Vector node offering a second set of operations selected through AbstractMultiOpNode. Each
 * operation is registered with a key, a name, a delegate, and the sockets that feed it and receive
 * its result. Reading either output triggers DoOperation through onAsked, so results are computed
 * on demand when a downstream socket asks. Number inputs arrive as double and are narrowed to
 * float for the Vector3 API.
 */
using System;
using UnityEngine;


namespace Pelvotia
{
    public class VectorOpNodeAdvanced : AbstractMultiOpNode
    {
        public VectorInputSocket vecInA;
        public VectorInputSocket vecInB;
        public NumberInputSocket numIn;
        public VectorOutputSocket vecOut;
        public NumberOutputSocket numOut;

        protected override void Start()
        {
            base.Start();

            // Both outputs are hooked because each registered operation writes to one or the
            // other. Whichever output is read triggers the recomputation.
            vecOut.onAsked.AddListener(DoOperation);
            numOut.onAsked.AddListener(DoOperation);
        }

        protected override void RegisterOperations()
        {
            // Operations that assume a normalized vector output
            AddOperation("pelvotia_op_vector_op_2_normalize", "normalize", new Func<Vector3, Vector3>((Vector3 vector3) => vector3.normalized),
                -1, vecInA, vecOut);

            // Operations that take one Vector3
            AddOperation("pelvotia_op_vector_op_2_invert", "invert", new Func<Vector3, Vector3>((Vector3 vector3) => vector3 * -1f), -1,
                vecInA, vecOut);
            // Drops the y component, so (1, 2, 3) becomes (1, 0, 3).
            AddOperation("pelvotia_op_vector_op_2_flatten", "flatten", new Func<Vector3, Vector3>((Vector3 vector3) =>
                new Vector3(vector3.x, 0f, vector3.z)), -1, vecInA, vecOut);

            // Operations that take two Vector3's and a number
            AddOperation("pelvotia_op_vector_op_2_lerp", "lerp",
                new Func<Vector3, Vector3, double, Vector3>((Vector3 a, Vector3 b, double t) => Vector3.Lerp(a, b, (float)t)), -1, new IReceiver[] { vecInA, vecInB, numIn },
                vecOut);
            // As with lerp, the double factor from numIn is narrowed to float, and Unity clamps it
            // to the range 0 to 1.
            AddOperation("pelvotia_op_vector_op_2_slerp", "slerp",
                new Func<Vector3, Vector3, double, Vector3>((Vector3 a, Vector3 b, double t) => Vector3.Slerp(a, b, (float)t)), -1, new IReceiver[] { vecInA, vecInB, numIn }, vecOut);

            // Operations that take two Vector3's
            AddOperation("pelvotia_op_vector_op_2_project_vector", "project_vector", new Func<Vector3, Vector3, Vector3>(Vector3.Project), -1,
                new IReceiver[] { vecInA, vecInB }, vecOut);
            // Removes A's component along the normal B. For A = (1, 2, 0) and B = (0, 1, 0), the
            // result is (1, 0, 0).
            AddOperation("pelvotia_op_vector_op_2_project_plane", "project_plane", new Func<Vector3, Vector3, Vector3>(Vector3.ProjectOnPlane), -1,
                new IReceiver[] { vecInA, vecInB }, vecOut);
            // B is treated as the surface normal. Reflecting (1, -1, 0) off (0, 1, 0) gives (1, 1,
            // 0).
            AddOperation("pelvotia_op_vector_op_2_reflect_vector", "reflect_vector", new Func<Vector3, Vector3, Vector3>(Vector3.Reflect), -1,
                new IReceiver[] { vecInA, vecInB },
                vecOut);
            // Argument order matters, since A cross B equals minus (B cross A).
            AddOperation("pelvotia_op_vector_op_2_cross_product", "cross_product", new Func<Vector3, Vector3, Vector3>(Vector3.Cross), -1,
                new IReceiver[] { vecInA, vecInB }, vecOut);

            // Special case operations
            AddOperation("pelvotia_op_vector_op_2_dot_product", "dot_product",
                new Func<Vector3, Vector3, double>((Vector3 vector3A, Vector3 vector3B) => Vector3.Dot(vector3A, vector3B)), -1,
                new IReceiver[] { vecInA, vecInB }, numOut);
            // Unity returns the unsigned angle in degrees, widened to double. For example, (1, 0,
            // 0) and (0, 1, 0) give 90.
            AddOperation("pelvotia_op_vector_op_2_angle", "angle",
                new Func<Vector3, Vector3, double>((Vector3 vector3A, Vector3 vector3B) => Vector3.Angle(vector3A, vector3B)), -1,
                new IReceiver[] { vecInA, vecInB },
                numOut);

            // Operations that assume no rules about the floats
            AddOperation("pelvotia_op_vector_op_2_min", "min", new Func<Vector3, Vector3, Vector3>(Vector3.Min), -1, new IReceiver[] { vecInA, vecInB },
                vecOut);
            // Works per component, so Max of (1, 5, 2) and (3, 0, 2) is (3, 5, 2).
            AddOperation("pelvotia_op_vector_op_2_max", "max", new Func<Vector3, Vector3, Vector3>(Vector3.Max), -1, new IReceiver[] { vecInA, vecInB },
                vecOut);
            // Shortens A only if it is longer than the number. For example, (3, 4, 0) with a limit
            // of 2.5 becomes (1.5, 2, 0).
            AddOperation("pelvotia_op_vector_op_2_limit_length", "limit_length",
                new Func<Vector3, double, Vector3>((Vector3 vector3, double d) => Vector3.ClampMagnitude(vector3, (float)d)), -1,
                new IReceiver[] { vecInA, numIn }, vecOut);
            // Skips the square root, so (3, 4, 0) gives 25 rather than 5.
            AddOperation("pelvotia_op_vector_op_2_length_squared", "length_squared", new Func<Vector3, double>((Vector3 vector3) => vector3.sqrMagnitude),
                -1, vecInA, numOut);
        }
    }
}
