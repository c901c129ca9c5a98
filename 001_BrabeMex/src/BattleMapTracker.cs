/*
 * Records which of ten battles have been completed. Once all ten are marked, it advances the hint,
 * shows the completion panel and hides the map. Each MarkComplete call sets at most one flag and
 * then rechecks all ten.
 */
using UnityEngine;
using UnityEngine.UI;
using VXR;

public class BattleMapTracker : MonoBehaviour
{
    [SerializeField] private GameObject CompleteUI;
    [SerializeField] private GameObject Map;
    [SerializeField] private HintManager hintManager;

    private bool DDAY;
    private bool PearlHarbor;
    private bool Midway;
    private bool Stalingrad;
    private bool OpTorch;
    private bool Berlin;
    private bool Okinawa;
    private bool DeathMarch;
    private bool Nagasaki;
    private bool Tokyo;
    
    /// <summary>
    /// A name with no matching case sets no flag but still runs the check. Marking the same battle
    /// twice changes nothing.
    /// </summary>
    public void MarkComplete(string battle)
    {
        switch (battle)
			{
				case "DDAY":
					DDAY = true;
                    break;

                case "PearlHarbor":
					PearlHarbor = true;
                    break;

                case "Midway":
					Midway = true;
                    break;

                case "Stalingrad":
					Stalingrad = true;
                    break;

                case "OpTorch":
					OpTorch = true;
                    break;

                case "Berlin":
					Berlin = true;
                    break;

                case "Okinawa":
					Okinawa = true;
                    break;

                case "DeathMarch":
					DeathMarch = true;
                    break;

                case "Nagasaki":
					Nagasaki = true;
                    break;

                case "Tokyo":
					Tokyo = true;
                    break;

            }
        CheckAllBattles();
    }

    private void CheckAllBattles()
    {
        // Once all ten flags are true, this block runs again on every later MarkComplete call, so
        // UpdateHint is called each time.
        if(DDAY && PearlHarbor && Midway && Stalingrad && OpTorch && Berlin && Okinawa && DeathMarch && Nagasaki && Tokyo)
        {
            hintManager.UpdateHint();
            CompleteUI.SetActive(true);
            Map.SetActive(false);
        }
    }

}
