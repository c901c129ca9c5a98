/*
 * Plays a quack and a squash-and-bounce scale animation that always settles back at the scale
 * recorded in Start.
 */
using UnityEngine;

public class RubberDucky : MonoBehaviour
{
    [SerializeField] private AudioSource quackSound;
    private Vector3 startScale;

    void Start()
    {
        startScale = transform.localScale;
    }

    public void Quack()
    {
        // Stopping first restarts the clip from the beginning when it is already playing.
        quackSound.Stop();
        quackSound.Play();

        // Cancels an unfinished bounce. The squash then starts from the current scale, 0.8 of it
        // over 0.1 s, and the elastic tween springs back to startScale over 0.2 s.
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, transform.localScale * 0.8f, 0.1f)
            .setEase(LeanTweenType.easeInOutQuad)
            .setOnComplete(() =>
            {
                LeanTween.scale(gameObject, startScale, 0.2f)
                    .setEase(LeanTweenType.easeOutElastic);
            });
    }

}
