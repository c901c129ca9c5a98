/*
 * Moves this object to the position of a scene object named "HEAD FOLLOW POINT" every frame, but
 * only on the Photon master client and only once it is in a room.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace CYSAVO_HVAC
{
    public class FindAndFollowTarget : MonoBehaviour
    {
        private Transform target;
        private bool isInRoom = false;

        private void Start()
        {
            StartCoroutine(WaitForRoom());
        }

        private void Update()
        {
            if(!isInRoom)
                return;

            // The lookup repeats every frame, so a follow point that appears or is replaced later
            // is still found.
            target = GameObject.Find("HEAD FOLLOW POINT").transform;
            gameObject.transform.position = target.transform.position;
        }

        private IEnumerator WaitForRoom()
        {
            yield return new WaitUntil(() => PhotonNetwork.InRoom);

            // Non-master clients leave isInRoom false, so Update never moves their copy.
            if(!PhotonNetwork.IsMasterClient)
                yield break;

            isInRoom = true;
        }
    }
}
