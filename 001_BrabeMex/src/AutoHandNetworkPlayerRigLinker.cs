/*
 * Holds two inspector-filled lists of joint transforms, one for each hand; the component runs no
 * logic of its own.
 */
using System.Collections.Generic;
using Photon.Pun;
using PlayerInteracting.Hands;
using UnityEngine;
using AutohandPlayerRigLink = PlayerInteracting.Hands.AutohandPlayerRigLink;

public class AutoHandNetworkPlayerRigLinker : MonoBehaviour
{
    public List<Transform> leftHandJoints = new List<Transform>();
    public List<Transform> rightHandJoints = new List<Transform>();
}
