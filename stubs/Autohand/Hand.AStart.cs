// Stands in for Autohand's Hand: the highlight material, highlighter and animator that the avatar rig copies and checks.
using UnityEngine;

namespace Autohand
{
    public partial class Hand
    {
        public Material defaultHighlight;
        public Component highlighter;
        public Animator handAnimator;
    }
}
