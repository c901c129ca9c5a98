/*
 * Fills the sibling ReportMonoFlag's success and failure texts from the sibling BreedStation's
 * breed name during Awake.
 */
using UnityEngine;

public class AgricultureBreedStationReport : MonoBehaviour
{
    private ReportMonoFlag reportFlag;
    
    private BreedStation breedStation;

    private void Awake()
    {
        reportFlag = GetComponent<ReportMonoFlag>();
        breedStation = GetComponent<BreedStation>();
        var n = breedStation.breed.name;
        reportFlag.trueDesc = n + " correctly identified!";
        reportFlag.falseDesc = n + " has incorrect matches";
    }
}
