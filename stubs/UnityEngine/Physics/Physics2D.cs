// Stands in for UnityEngine's 2D physics types that the parts name in message signatures (Collider2D, Collision2D, Joint2D).
namespace UnityEngine
{
    public class Collider2D : Behaviour { }
    public class Joint2D : Behaviour { }
    public class Collision2D
    {
        public Collider2D collider { get; set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
    }
}
