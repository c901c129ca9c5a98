/*
 * Mirrors the chosen tablet on a jumbotron. While a source is set, every 60 frames a copy of the
 * tablet is placed under this object and the older copy is destroyed, so one snapshot stays on
 * screen and is refreshed.
 */
using UnityEngine;
using UnityEngine.UI;

public class BroadcastUI : MonoBehaviour
{
    public Text broadcastText;
    private SLMasterUI currentTablet;
    private int frameCount;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (currentTablet != null)
        {
            frameCount += 1;
            if (frameCount % 60 == 0)
            {
                Copy();
            }
        }
    }

    public void Copy()
    {
        // With no children the first copy is simply added; after that each call adds a copy and
        // then destroys child 0, the oldest.
        if (transform.childCount <= 1)
        {
            GameObject copy = Instantiate(currentTablet.gameObject, transform);
            copy.layer = LayerMask.NameToLayer("Ignore Raycast");
            copy.SetActive(true);
        }
        
        if (transform.childCount > 1)
        {
            ClearOld();
        }
    }

    public void ClearOld()
    {
        if (transform.childCount > 0)
        {
            Destroy(transform.GetChild(0).gameObject);
        }
    }

    public void SwitchSource(SLMasterUI newTablet)
    {
        if (currentTablet != null)
        {
            // Only one tablet broadcasts at a time, so the previous tablet's button is reset.
            currentTablet.broadcastButton.Unpress();
        }

        currentTablet = newTablet;
        broadcastText.text = "Broadcasting from " + currentTablet.tabletName;
    }

    public void CancelSource()
    {
        if (currentTablet != null)
        {
            currentTablet = null;
            ClearOld();
            broadcastText.text = "No Signal Received";
        }
    }
}
