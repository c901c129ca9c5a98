/*
 * Holds the sprite list that PsycMRIHostControls shows when this object's button is clicked.
 */
using System.Collections.Generic;
using UnityEngine;

public class PsycSequence : MonoBehaviour
{
    public List<Sprite> sequence;
}
