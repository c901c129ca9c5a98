/*
 * Extends AgroAccident with horse-specific extras. BehindHorseTip and UnderHorseChinTip show a tip
 * and start that pose's person animator. The Begin methods apply the normal material. A correct
 * placement also plays a heart particle burst, and HorseUpset plays one random clip.
 */
using UnityEngine;
using UnityEngine.Events;

public class AgroHorseAccident : AgroAccident {
    private Animator underChinAnimator;
    private Animator behindAnimator;
    [SerializeField]
    private GameObject tipUnderChin;
    [SerializeField]
    private GameObject tipBehind;

    [SerializeField]
    private GameObject personUnderChin;
    [SerializeField]
    private GameObject personBehind;
    [SerializeField]
    private GameObject personOnSide;

    [SerializeField]
    private ParticleSystem psHearts;

    [SerializeField]
    private AudioSource horseAudioSource;
    [SerializeField]
    private AudioClip[] horseUpsetClips;

    /// <summary>
    /// This declaration hides the base Start, so base.Start is called explicitly to keep the
    /// station subscriptions and the name map.
    /// </summary>
    private void Start() {
        base.Start();

        underChinAnimator = personUnderChin.GetComponent<Animator>();
        behindAnimator = personBehind.GetComponent<Animator>();
    }


    public void BehindHorseTip() {
        tipBehind.SetActive(true);
        behindAnimator.SetTrigger("start");
    }

    public void UnderHorseChinTip() {
        tipUnderChin.SetActive(true);
        underChinAnimator.SetTrigger("start");
    }

    public void BeginBehindHorse() {
        SetPersonNormal();
    }

    public void BeginUnderChin() {
        SetPersonNormal();
    }

    public override void SetPersonCorrect() {
        base.SetPersonCorrect();
        psHearts.Play();
    }

    public void HorseUpset() {
        // The integer Random.Range excludes its upper bound, so the index falls in 0 to Length-1;
        // with three clips, any of indices 0, 1 and 2 can play.
        horseAudioSource.PlayOneShot(horseUpsetClips[Random.Range(0, horseUpsetClips.Length)]);
    }
}
