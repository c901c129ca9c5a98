/*
 * A self-closing message. Enabling it raises onOpen, and Update counts the seconds it has been
 * alive. Once past lifeSpan, Close raises onClose and destroys the object destroyTime seconds
 * later.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class Notification : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI tmp;

    [SerializeField] float destroyTime = 1;

    public TextMeshProUGUI GetTMP => tmp;

    public UnityEvent onOpen, onClose;

    /// <summary>
    /// Stays at 1 second unless SetLifeSpan is called, as NotificationManager does after creating a
    /// notification.
    /// </summary>
    private float lifeSpan = 1;

    float _currentLifeSpan;

    public void SetLifeSpan(float time){
        lifeSpan = time;
    }

    private void OnEnable() {
        Open();
    }

    public void Open(){
        onOpen?.Invoke();
    }

    public void Close(){
        onClose?.Invoke();
        Destroy(gameObject, destroyTime);
    }

    void Update(){

        if(_currentLifeSpan > lifeSpan){
            Close();
            return;
        }

        _currentLifeSpan += Time.deltaTime;

    }
}
