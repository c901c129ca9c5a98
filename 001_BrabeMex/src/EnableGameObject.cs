using UnityEngine;
using VXR;
public class EnableGameObject : MonoBehaviour
{
    //used for any instances where we want to enable a game object
    [SerializeField] GameObject gameObject1;
    [SerializeField] ParticleSystemManager particleSystem;
    [SerializeField] HintManager hintManager;
    public void EnableTheGameObject()
    {
        gameObject1.SetActive(true);
        particleSystem.Correct();

        // The hint manager is optional. The particle manager is always called, so it must be
        // assigned.
        if (hintManager != null)
        {
            hintManager.UpdateHint();
        }
    }
}
