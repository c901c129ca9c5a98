/*
 * Builds a ten-by-ten chart of numbered slots and a pool of inactive blocks at start. While touch
 * checking runs, a coroutine polls around the right hand, highlights the nearest slot and records
 * it as the selection. PoolNewBlock then activates a free pooled block at that slot. Stopping the
 * check clears the highlight and the selection, so blocks spawn only while it runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AlgebraHundredChart : MonoBehaviour
{
    [SerializeField] public GameObject numBlockSlotPrefab;
    [SerializeField] GameObject blockPrefab;
    List<AlgebraScaleBlock> blockPool = new List<AlgebraScaleBlock>();
    [SerializeField] int blockPoolSize = 16;
    [SerializeField] Transform blockOrigin;
    [SerializeField] float distanceBetweenBlocks;
    /// <summary>
    /// Indexed by slot number minus one, so slots[0] holds 1 and slots[99] holds 100.
    /// </summary>
    private AlgebraNumberBlockSlot[] slots = new AlgebraNumberBlockSlot[100];
    private AlgebraNumberBlockSlot selectedSlot;
    [SerializeField] AlgebraHundredChartHandHelper leftHand;
    [SerializeField] AlgebraHundredChartHandHelper rightHand;
    List<AlgebraNumberBlockSlot> touchingSlots = new List<AlgebraNumberBlockSlot>();
    [SerializeField] HighlightManager touchingHighlight;
    float tick = 0.02f;

    [SerializeField] Material numberBlockMat;

    private void Awake()
    {
       
    }

    void Start()
    {
        Init();
    }

    void Init()
    {
        // Instantiate and inform each numBlockSlot
        GameObject numberBlockSlot;
        // Row i steps downward and column j steps along z, so numbers read left to right, then top
        // to bottom.
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                // Offset the position
                numberBlockSlot = Instantiate(numBlockSlotPrefab, blockOrigin.position + new Vector3(0, -i * distanceBetweenBlocks, j * distanceBetweenBlocks), Quaternion.Euler(0, 90f, 0), transform);
                AlgebraNumberBlockSlot numScript = numberBlockSlot.GetComponent<AlgebraNumberBlockSlot>();
                // Inform the num slot of ...
                int num = (i * 10) + j + 1;
                numScript.chart = this;
                numScript.value = num;
                // Example: row i = 2 and column j = 4 give num 25, stored at slots[24].
                this.slots[num - 1] = numScript;

                // Offset the uvs
                Vector2 uvOffset = new Vector2(j / 10.0f, -i / 10.0f);
                // Reading meshFilter.mesh gives each slot its own mesh copy. Shifting every UV by
                // a tenth per column and down a tenth per row makes each slot show its own cell of
                // one shared 10x10 image.
                Vector2[] uvs = numScript.meshFilter.mesh.uv;
                for (int k = 0; k < uvs.Length; k++)
                {
                    uvs[k] += uvOffset;
                }
                numScript.uvs = uvs;
                numScript.meshFilter.mesh.uv = uvs;

                numberBlockSlot.name = "Number Block Slot: " + num;
            }
        }

        blockPool.Clear();
        GameObject tempBlockObj = null;
        // Pool blocks start inactive, and PoolNewBlock treats an inactive block as free.
        for (int i = 0; i < blockPoolSize; i++)
        {
            tempBlockObj = Instantiate(blockPrefab, transform.position, transform.rotation, transform);
            AlgebraScaleBlock tempBlock = tempBlockObj.GetComponent<AlgebraScaleBlock>();
            tempBlock.gameObject.SetActive(false);
            blockPool.Add(tempBlock);
        }
    }

    public void DestroyBlock(Collider col)
    {
        AlgebraScaleBlock block;
        if (!col.TryGetComponent<AlgebraScaleBlock>(out block)) { return; }
        UnpoolBlock(block);
    }

    public void PoolNewBlock()
    {
        AlgebraScaleBlock newBlock = null;
        foreach (AlgebraScaleBlock block in blockPool)
        {
            if (!block.gameObject.activeSelf)
            {
                newBlock = block;
                break;
            }
        }

        // Nothing spawns if every pooled block is active or no slot is selected.
        if (newBlock == null) { return; }
        if (selectedSlot == null) { return; }
        newBlock.Init(selectedSlot);
        newBlock.Activate();
    }


    public void UnpoolBlock(AlgebraScaleBlock block)
    {
        // Only blocks from this chart's pool are deactivated; any other block is left alone.
        if (!blockPool.Contains(block)) { return; }

        block.Deactivate();
    }

    // Coroutine to see if a number block slot is being touched (or close to being touched) by the hands
    public void StartCheckingForTouches() 
    {
        // Only the right hand is polled.
        StartCoroutine(CheckForHandOverlap(rightHand));
    }


    public void StopCheckingForTouches()
    {
        touchingHighlight.Clear();

        selectedSlot = null;

        // Ends the polling coroutine along with any other coroutine on this component.
        StopAllCoroutines();
    }

    IEnumerator CheckForHandOverlap(AlgebraHundredChartHandHelper hand)
    {
        while(true)
        {
            yield return new WaitForSeconds(tick);
            // Looks within 0.1 units of the hand for colliders on the Microscope layer, triggers
            // included.
            Collider[] cols = Physics.OverlapSphere(hand.transform.position, 0.1f, LayerMask.GetMask("Microscope"), QueryTriggerInteraction.Collide).ToArray();

            // With no colliders in range, the previous selection is kept.
            if (cols.Count() != 0)
            {
                // if so, then set the closest slot to the hand to be the current
                AlgebraNumberBlockSlot col = cols.Select(col => col.GetComponent<AlgebraNumberBlockSlot>()).Where(slot => slot != null).OrderBy(col => (hand.transform.position - col.transform.position).sqrMagnitude).FirstOrDefault();


                // Clears the old highlight when the nearest slot changes. col is null when nearby
                // colliders are not slots, and that clears selectedSlot below.
                if (selectedSlot == null)
                {
                    touchingHighlight.Clear();                   
                }
                else if (selectedSlot != col)
                {
                    touchingHighlight.Remove(selectedSlot.gameObject);
                }

                if (col != null)
                {
                    touchingHighlight.Add(col.gameObject);
                    col.SelectedFrom();
                }

                selectedSlot = col;

            }
        }
    }

    public void SetMultiple(Rigidbody rb)
    {
        AlgebraScaleBlock block;
        if (!rb.TryGetComponent<AlgebraScaleBlock>(out block)) { return; }
        // Writes to the block's shared material, so every renderer using that material sees the
        // value.
        block.meshRenderer.sharedMaterial.SetFloat("_Multiple", block.value);
    }

    public void SetMultiple(int multiple)
    {
        numberBlockMat.SetFloat("_Multiple", multiple);

        Debug.Log("Set Multiple");
    }
  
}
