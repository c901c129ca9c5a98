/*
 * Outputs one direction vector selected by the mode. When a spawnable is connected, the up, right
 * and forward modes and their negations return that object's world-space axes. Without one, they
 * return the fixed world vectors. The one and zero modes have no input and always return
 * constants. The value is computed through DoOperation each time the output is asked.
 */
using UnityEngine;
namespace Pelvotia{
    
/// <summary>
/// This node allows to retieve basic vector values like
/// - local.up, - local.down
/// - local.right, - local.left
/// - local.forward, - local.backward
/// - vec.one
/// - vec.zero
/// </summary>
    public class VectorBasisNode : AbstractMultiOpNode
    {
        public SpawnableInputSocket spawnableIn;
        public VectorOutputSocket vectorOut;

        protected override void Start()
        {
            base.Start();
            // Each read of vectorOut evaluates the current mode's function, so the result follows
            // the object's rotation at that moment.
            vectorOut.onAsked.AddListener(DoOperation);
        }
        
        protected override void RegisterOperations()
        {
            AddOperation("pelvotia_op_vector_basis_up", "up", (CreatorSpace.SelectionBubble a) => a ? a.transform.up : Vector3.up, -1, spawnableIn, vectorOut);
            // The opposite directions are the negated axes of the transform. Negating up gives
            // down.
            AddOperation("pelvotia_op_vector_basis_down", "down", (CreatorSpace.SelectionBubble a) => a ? -a.transform.up : Vector3.down, -1, spawnableIn, vectorOut);
            AddOperation("pelvotia_op_vector_basis_right", "right", (CreatorSpace.SelectionBubble a) => a ? a.transform.right : Vector3.right, -1, spawnableIn, vectorOut);
            AddOperation("pelvotia_op_vector_basis_left", "left", (CreatorSpace.SelectionBubble a) => a ? -a.transform.right : Vector3.left, -1, spawnableIn, vectorOut);
            AddOperation("pelvotia_op_vector_basis_forward", "forward", (CreatorSpace.SelectionBubble a) => a ? a.transform.forward : Vector3.forward, -1, spawnableIn, vectorOut);
            AddOperation("pelvotia_op_vector_basis_backward", "backward", (CreatorSpace.SelectionBubble a) => a ? -a.transform.forward : Vector3.back, -1, spawnableIn, vectorOut);
            // The null input means these modes ignore any connected spawnable.
            AddOperation("pelvotia_op_vector_basis_one", "one", () => Vector3.one, -1, null, vectorOut);
            AddOperation("pelvotia_op_vector_basis_zero", "zero", () => Vector3.zero, -1, null, vectorOut);
        }
    }
}
