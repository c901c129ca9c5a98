/*
 * Switches which of three state bosses, and its matching state text, is shown, keyed by a state
 * name string. Each recognized case turns its own boss and text on and turns the other two of each
 * off. Any other string falls to default and leaves every object as it was.
 */
using UnityEngine;

public class ActiveBossManager : MonoBehaviour
{
    [SerializeField] GameObject CaliforniaBoss;
    [SerializeField] GameObject TennesseeBoss;
    [SerializeField] GameObject PennsylvaniaBoss;
    [SerializeField] GameObject CaliforniaBossText;
    [SerializeField] GameObject TennesseeBossText;
    [SerializeField] GameObject PennsylvaniaBossText;
    [SerializeField] GameObject CaliforniaText;
    [SerializeField] GameObject TennesseeText;
    [SerializeField] GameObject PennsylvaniaText;
    public void ChangeBoss(string state)
    {
        // Matching is exact and case-sensitive, so "california" or "CA" hits default and nothing
        // changes. Every boss and state-text field a case touches must be assigned, or that
        // SetActive call throws partway through the switch.
        switch (state)
        {
            case "California":
                CaliforniaBoss.SetActive(true);
                TennesseeBoss.SetActive(false);
                PennsylvaniaBoss.SetActive(false);
                CaliforniaText.SetActive(true);
                TennesseeText.SetActive(false);
                PennsylvaniaText.SetActive(false);
                break;
            case "Tennessee":
                CaliforniaBoss.SetActive(false);
                TennesseeBoss.SetActive(true);
                PennsylvaniaBoss.SetActive(false);
                CaliforniaText.SetActive(false);
                TennesseeText.SetActive(true);
                PennsylvaniaText.SetActive(false);
                break;
            case "Pennsylvania":
                CaliforniaBoss.SetActive(false);
                TennesseeBoss.SetActive(false);
                PennsylvaniaBoss.SetActive(true);
                CaliforniaText.SetActive(false);
                TennesseeText.SetActive(false);
                PennsylvaniaText.SetActive(true);
                break;
            default:
                break;

        }
    }
}
