// Stands in for UnityEngine.Collision, ContactPoint and ControllerColliderHit: what a contact message carries (the stand-in physics raises none itself).
namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider thisCollider { get; set; }
    }

    public class Collision
    {
        ContactPoint[] contactsRaw = new ContactPoint[0];
        public Collider collider { get; set; }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public ArticulationBody articulationBody { get { return collider != null ? collider.GetComponentInParent<ArticulationBody>(true) : null; } }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null; } }
        public GameObject gameObject { get { return transform != null ? transform.gameObject : null; } }
        public Vector3 relativeVelocity { get; set; }
        public Vector3 impulse { get; set; }
        public ContactPoint[] contacts { get { return (ContactPoint[])contactsRaw.Clone(); } set { contactsRaw = value ?? new ContactPoint[0]; } }
        public int contactCount { get { return contactsRaw.Length; } }
        public ContactPoint GetContact(int index) { return contactsRaw[index]; }
    }

    /// <summary>
    /// Unlike Unity's ControllerColliderHit, this one carries no members at all: no controller,
    /// collider, point, normal or move direction.
    /// </summary>
    public class ControllerColliderHit { }
}
