// Stands in for Autohand's Grabbable.hightlightMaterial (set by 001's forensics briefcase objects): the material shown while it is highlighted, kept as set.
using UnityEngine;

namespace Autohand
{
    public partial class Grabbable
    {
        public Material hightlightMaterial;
    }
}
