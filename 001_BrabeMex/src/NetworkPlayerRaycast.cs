/*
 * Draws one remote player's hand rays, a blue or an orange line per hand. SetPlayer ties the two
 * ray origins to that player's avatar hands through position constraints. ActivateRay shows one
 * colour on one hand and points that hand's end constraint at a target. DeactivateRays hides a
 * hand's lines and releases its end, and Update does the same on its own once the target transform
 * is destroyed.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit;

public class NetworkPlayerRaycast : MonoBehaviour
{
    private NetworkPlayer myPlayer;

    public PositionConstraint leftConstraint;
    public PositionConstraint rightConstraint;

    public LineRendererManager orangeLeft;
    public LineRendererManager blueLeft;

    public LineRendererManager orangeRight;
    public LineRendererManager blueRight;

    public PositionConstraint leftTarget;
    public PositionConstraint rightTarget;

    /// <summary>
    /// Each origin constraint is switched off while the hand source is added and switched back on
    /// afterwards. AddSource appends, so every call adds another weight-1 source rather than
    /// replacing the previous hand.
    /// </summary>
    public void SetPlayer(NetworkPlayer networkPlayer)
    {
        myPlayer = networkPlayer;

        var constraintSource = new ConstraintSource();

        leftConstraint.constraintActive = false;
        constraintSource.sourceTransform = networkPlayer.leftUMAAvatarHand;
        constraintSource.weight = 1;

        leftConstraint.AddSource(constraintSource);

        leftConstraint.constraintActive = true;

        var constraintSource2 = new ConstraintSource();

        rightConstraint.constraintActive = false;
        constraintSource2.sourceTransform = networkPlayer.rightUMAAvatarHand;
        constraintSource2.weight = 1;

        rightConstraint.AddSource(constraintSource2);

        rightConstraint.constraintActive = true;
    }

    public void ActivateRay(bool isBlue, bool isLeft, Transform target)
    {
        var constraintSource = new ConstraintSource();
        constraintSource.weight = 1;
        constraintSource.sourceTransform = target;

        // The two colours are exclusive on a hand: showing one always hides the other.
        if (isLeft)
        {
            if (isBlue)
            {
                blueLeft.gameObject.SetActive(true);
                orangeLeft.gameObject.SetActive(false);
            }
            else
            {
                blueLeft.gameObject.SetActive(false);
                orangeLeft.gameObject.SetActive(true);
            }

            // SetSource overwrites slot 0 instead of appending, so repeated activations keep a
            // single target. leftTarget must already hold a source at index 0.
            leftTarget.SetSource(0, constraintSource);
            leftTarget.constraintActive = true;
        }
        else
        {
            if (isBlue)
            {
                blueRight.gameObject.SetActive(true);
                orangeRight.gameObject.SetActive(false);
            }
            else
            {
                blueRight.gameObject.SetActive(false);
                orangeRight.gameObject.SetActive(true);
            }

            rightTarget.SetSource(0, constraintSource);
            rightTarget.constraintActive = true;
        }
    }

    /// <summary>
    /// Both colours are hidden because the caller does not say which one is showing.
    /// </summary>
    public void DeactivateRays(bool isLeft)
    {
        if (isLeft)
        {
            blueLeft.gameObject.SetActive(false);
            orangeLeft.gameObject.SetActive(false);
            leftTarget.constraintActive = false;
        }
        else
        {
            blueRight.gameObject.SetActive(false);
            orangeRight.gameObject.SetActive(false);
            rightTarget.constraintActive = false;
        }
    }

    private void Update()
    {
        // Unity's null check is also true for a destroyed object. A target removed from the scene
        // therefore turns this hand's rays off on the next frame.
        if (leftTarget.constraintActive)
        {
            if(leftTarget.GetSource(0).sourceTransform == null)
            {
                blueLeft.gameObject.SetActive(false);
                orangeLeft.gameObject.SetActive(false);
                leftTarget.constraintActive = false;
            }
        }
        
        if(rightTarget.constraintActive)
        {
            if (rightTarget.GetSource(0).sourceTransform == null)
            {
                blueRight.gameObject.SetActive(false);
                orangeRight.gameObject.SetActive(false);
                rightTarget.constraintActive = false;
            }
        }
    }
}
