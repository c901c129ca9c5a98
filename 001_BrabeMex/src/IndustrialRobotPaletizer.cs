/*
 * Each frame, sets the Animator bool hasPalet from the assigned pallet: it is true only while a
 * pallet is assigned and not completed. needPalet is true only when no pallet is assigned.
 * playAudio acts as a trigger: setting it true plays the AudioSource, and reading it always gives
 * false.
 */
using UnityEngine;

public class IndustrialRobotPaletizer : MonoBehaviour
{
    public bool needPalet = false;
    private AudioSource audioSource;
    public IndustrialPalet myPalet;
    public Transform myPaletPos, myDropOffPoint;

    public bool playAudio
	{
		get
		{
			return false;
		}
		set
		{
			if(value)
			{
				PlayAudio();
			}
		}
	}
    private Animator anim;

    /// <summary>
    /// The Animator and AudioSource must be on this same GameObject.
    /// </summary>
    void Start()
    {
        anim = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
    }


    // Update is called once per frame
    void Update()
    
    {
        if(myPalet == null)
        {
            needPalet = true;
            // The bool is read before writing, so the parameter changes only when the state
            // actually differs.
            if(anim.GetBool("hasPalet") == true)
            {
                anim.SetBool("hasPalet", false);
            }
        }
        else
        {
            if(myPalet.paletCompleted == true)
            {
               if(anim.GetBool("hasPalet") == true)
               {
                   anim.SetBool("hasPalet", false);
               }
               needPalet = false;
            }
            else
            {
                if(anim.GetBool("hasPalet") == false)
                {
                    anim.SetBool("hasPalet", true);
                }
                needPalet = false;
            }
          

        }

    }

     public void PlayAudio()
     {
         audioSource.Play();
     }
}
