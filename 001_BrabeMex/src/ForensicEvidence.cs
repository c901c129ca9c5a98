/*
 * Holds a display name for a piece of evidence and a flag for hiding it in the lab;
 * CollectEvidence fires OnEvidenceCollect and does nothing when no handler is attached.
 */
using UnityEngine;

public class ForensicEvidence : MonoBehaviour
{
    [SerializeField] private string evidenceDisplayName;

    public delegate void EvidenceCollectDelegate();

    public EvidenceCollectDelegate OnEvidenceCollect;

    public bool dontShowInLab;

    public string GetEvidenceDisplayName => evidenceDisplayName;

    public void CollectEvidence()
    {
        OnEvidenceCollect?.Invoke();
    }
    
    
}
