/*
 * Declares EvidenceCompletion as a plain C# class with no members.
 */
using UnityEngine;

namespace Forensics.ForensicsEvidence
{
    public class EvidenceCompletion
    {
    }
}
