/*
 * Visual-scripting node that drives a SpawnableUserFilePDF. Forward, backward and goTo inputs act
 * only on the client holding bubble ownership, page changes fire onPageChange, and the page
 * outputs are filled when asked.
 */
using Pelvotia;
using UnityEngine;

public class UserFilePDFNode : AbstractNode
{
    public FlowInputSocket forward;

    public FlowInputSocket backward;

    public FlowInputSocket goTo;
    
    public FlowOutputSocket onPageChange;

    public NumberInputSocket goToPage;
    
    public NumberOutputSocket currPage;

    public NumberOutputSocket totalPage;
    
    [SerializeField] private SpawnableUserFilePDF pdf;

    protected override void Start()
    {
        base.Start();

        pdf.eventPageChange += PageChanged;

        forward.onFlow.AddListener(() =>
        {
            if (Bubble.HasOwnership())
            {
                pdf.RightArrow();
            }
        });
        
        backward.onFlow.AddListener(() =>
        {
            if (Bubble.HasOwnership())
            {
                pdf.LeftArrow();
            }
        });
        
        goTo.onFlow.AddListener(() =>
        {
            if (Bubble.HasOwnership())
            {
                // Sockets count pages from 1 and the PDF from 0, so goToPage 3 becomes index 2.
                // The socket value is truncated to int.
                pdf.GoToPageNumber((int)goToPage.GetSocketValue()-1);
            }
        });
        
        currPage.onAsked.AddListener(() =>
        {
            // Converted back to 1-based numbering, so index 0 reads as page 1.
            currPage.SetSocketValue(pdf.CurrentIndex+1);
        });

        totalPage.onAsked.AddListener(() =>
        {
            totalPage.SetSocketValue(pdf.PageCount);
        });
    }

    private void PageChanged()
    {
        onPageChange.Flow();
    }
}
