/*
 * An animator state behaviour with no members, so it adds no state callbacks.
 */
using UnityEngine;

public class AgroAccidentTractorIsReady : StateMachineBehaviour
{
}
