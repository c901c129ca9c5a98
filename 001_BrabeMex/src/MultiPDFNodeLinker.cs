using UnityEngine;

/// <summary>
/// Ties the listed PDF nodes together while enabled: one leader, the rest follow it.
/// </summary>
public class MultiPDFNodeLinker : MonoBehaviour
{
    [SerializeField]
    private PDFNodeManager[] pdfNodes;
    private PDFNodeManager leader;

    void OnEnable()
    {
        // Find a leader from the set and establish relationships.
        EstablishLeaderFollowerRelationships();
    }

    void OnDisable()
    {
        // Clear relationships when disabled.
        ClearLeaderFollowerRelationships();
    }

    private void EstablishLeaderFollowerRelationships()
    {
        PDFNodeManager selectedLeader = null;

        // Find a leader: first node with a non-empty pdfUrl.
        foreach (var node in pdfNodes)
        {
            // The leader is the first entry with a pdfUrl; array order decides.
            if (node != null && !string.IsNullOrEmpty(node.pdfUrl))
            {
                selectedLeader = node;
                break;
            }
        }

        if (selectedLeader == null)
        {
            // Without a pdfUrl no links are made and leader stays null.
            return; // No nodes available or no valid leader.
        }

        leader = selectedLeader;

        // Set all other nodes as followers of the leader.
        foreach (var node in pdfNodes)
        {
            if (node != null && node != leader)
            {
                node.SetLeader(leader);
                leader.AddFollower(node);
            }
        }
    }

    private void ClearLeaderFollowerRelationships()
    {
        // Remove all follower relationships.
        if (leader != null)
        {
            // Unlinks the same array used when linking, so changing pdfNodes while enabled can
            // leave links behind.
            foreach (var node in pdfNodes)
            {
                if (node != null && node != leader)
                {
                    leader.RemoveFollower(node);
                    node.SetLeader(null);
                }
            }
        }
        leader = null;
    }
}
