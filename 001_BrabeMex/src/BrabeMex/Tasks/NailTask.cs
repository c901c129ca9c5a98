using UnityEngine;

namespace BrabeMex.Tasks
{
    /// <summary>
    /// Behaves exactly like TaskedObject; it adds nothing of its own.
    /// </summary>
    public class NailTask : TaskedObject
    {
        
    }
}
