/*
 * Models a contract that is signed when the pen collider leaves its trigger and can then be
 * animated into a folder. Signing adds the object to the folder's list once and shifts its mask.
 * Filing first moves it to a point above the folder, then into the folder, and records the final
 * spot in filePosition for fileFolder.collapse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class contract : MonoBehaviour
{
    public Vector3 filePosition;
    public GameObject mask;
    public GameObject aboveFolder;
    public GameObject inFolder;

    public Collider pen;

    private bool signed;

    public fileFolder folder;
    /// <summary>
    /// The signed flag stops repeat exits from adding the contract to the folder list again.
    /// </summary>
    private void OnTriggerExit(Collider other) {
        if( other == pen){
            if(!signed){
                sign();
            }
        }
    }

    public void sign() {
        folder.contracts.Add(this.gameObject);
        signed = true;
        // Moves the mask 0.06 units back along local z; document.sign applies the same offset.
        mask.transform.localPosition = new Vector3 (mask.transform.localPosition.x, mask.transform.localPosition.y, mask.transform.localPosition.z - .06f);
    }

    public void wrapper(){
        // Unsigned contracts are not filed.
        if(signed) { StartCoroutine(fileContract());}}

    public IEnumerator positionContract(){
        float deltaT = 0f;
        // Vector3.Lerp clamps t at 1, so deltaT reaching 1 places the object exactly on the
        // target. Vector3 == compares approximately, so the loop ends no later than about one
        // second.
        while(true){
            deltaT += Time.deltaTime;
            this.transform.position = Vector3.Lerp(this.transform.position, inFolder.transform.position, deltaT);
            if(this.transform.position == inFolder.transform.position){
                // The contract is shifted left by 0.01 for each contract in the folder list,
                // itself included. With three signed contracts, the shift is 0.03.
                this.transform.position = new Vector3(
                (float)(this.transform.position.x - (folder.contracts.Count * .01)),
                this.transform.position.y,
                this.transform.position.z
                );
                filePosition = this.transform.position;
                yield break;
            }
            yield return null;
        }
    }

    public IEnumerator fileContract(){
        float deltaT = 0f;
        // Making the Rigidbody kinematic stops physics from moving the contract while the
        // coroutines set its position.
        this.transform.localRotation = Quaternion.Euler(-90f, 90f, 0f);
        this.GetComponent<Rigidbody>().isKinematic = true;
        while(true){
            deltaT += Time.deltaTime;
            this.transform.position = Vector3.Lerp(this.transform.position, aboveFolder.transform.position, deltaT);
            if(this.transform.position == aboveFolder.transform.position){
                // The second stage starts only after the first stage arrives, so the two moves
                // never overlap.
                StartCoroutine(positionContract());
                yield break;
            }
            yield return null;
        }
    }

}
