/*
 * Creates notifications from a template under a layout group and exposes the most recently
 * awakened manager through the static Instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationManager : MonoBehaviour
{
    [SerializeField] LayoutGroup group;
    [SerializeField] float defaultMessageTime = 2;

    public Notification template;
    public static NotificationManager Instance;

    private void Awake() {
        Instance = this;
    }

    public void Message(string content){
        // Uses defaultMessageTime, which is 2 seconds unless changed.
        Message(content, defaultMessageTime);
    }

    public void Message(string content, float time){
        // The life span is set after Instantiate, by which point the new notification's OnEnable
        // has already raised onOpen.
        NewNotification(content).SetLifeSpan(time);
    }

    private Notification NewNotification(string initText = ""){
        var n = Instantiate(template);

        var tmp = n.GetTMP;

        // The notification root, which carries the text, is reparented into the layout group.
        n.transform.parent = group.transform;

        // Resets the text's local pose to its parent's origin.
        tmp.transform.localPosition = Vector3.zero;
        tmp.transform.localRotation = Quaternion.identity;

        tmp.text = initText;

        return n;
    }
}
