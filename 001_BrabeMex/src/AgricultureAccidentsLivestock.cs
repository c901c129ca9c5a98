/*
 * Looks up the attached Animator once in Awake and keeps it in a private field.
 */
using UnityEngine;

public class AgricultureAccidentsLivestock : MonoBehaviour
{
    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void BehindHorse()
    {
    }
    
    public void UnderHorseChin()
    {
    }
}
