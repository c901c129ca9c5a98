/*
 * Shows render_texture only while the player's head can be seen from at least one ray point. After
 * joining a room, it finds the object named "Head Follower". On each physics step, it casts a ray
 * of up to 100 units from every point toward that object against hit_layers. A ray counts only if
 * its first hit is that object, so anything in between blocks it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PsycToggleRenderTexture : MonoBehaviour
{
    GameObject player;

    [SerializeField] private GameObject render_texture;

    [SerializeField] private LayerMask hit_layers;

    [SerializeField] private List<Transform> ray_poitions;

    bool in_room;

    private void Start()
    {
        StartCoroutine(WaitForRoom());
    }

    private IEnumerator WaitForRoom()
    {
        yield return new WaitUntil(() => Photon.Pun.PhotonNetwork.InRoom);
        player = GameObject.Find("Head Follower");
        in_room = true;
    }

    private void FixedUpdate()
    {
        if (in_room)
        {
            bool any_raycast_hit = false;

            foreach (Transform ray_poition in ray_poitions)
            {
                Vector3 direction = (player.transform.position- ray_poition.position).normalized;
                RaycastHit hit;
                // The player's collider must be on a layer in hit_layers, or no ray can count as a
                // hit.
                if (Physics.Raycast(ray_poition.position, direction, out hit, 100, hit_layers))
                {
                    // RaycastHit.transform is the hit Rigidbody's transform when there is one, so
                    // the comparison is made against that object.
                    if (hit.transform == player.transform)
                    {
                        Debug.DrawRay(ray_poition.position, direction * hit.distance, Color.green);
                        any_raycast_hit = true;
                    }
                    else
                    {
                        Debug.DrawRay(ray_poition.position, direction * hit.distance, Color.red);
                    }

                }
            }
            // With an empty ray_poitions list, this always hides render_texture.
            render_texture.SetActive(any_raycast_hit);
        }
    }
}
