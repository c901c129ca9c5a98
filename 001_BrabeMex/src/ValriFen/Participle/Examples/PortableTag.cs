/*
 * Attaches a free-form text tag to a GameObject; empty by default.
 */
using UnityEngine;

namespace ValriFen.Participle.Examples
{
    public class PortableTag : MonoBehaviour
    {
        public string tagName = "";
    }
}
