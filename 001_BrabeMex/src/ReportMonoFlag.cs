/*
 * Adds a timestamped line to the lab report when the MonoFlag on this object turns true or false,
 * using the matching description. An empty description, or a null LabReport.Instance, means
 * nothing is added.
 */
using UnityEngine;

[RequireComponent(typeof(MonoFlag))]
public class ReportMonoFlag : MonoBehaviour
{
    private MonoFlag flag;

    public string trueDesc;
    public string falseDesc;

    private void Awake()
    {
        flag = GetComponent<MonoFlag>();
    }

    private void Start()
    {
        flag.onSetTrue.AddListener(ReportTrue);
        flag.onSetFalse.AddListener(ReportFalse);
    }

    private void ReportTrue()
    {
        if (trueDesc.Length > 0)
        {
            LabReport.Instance?.AddWithTimeStamp(trueDesc);
        }
    }

    private void ReportFalse()
    {
        if (falseDesc.Length > 0)
        {
            LabReport.Instance?.AddWithTimeStamp(falseDesc);
        }
    }
}
