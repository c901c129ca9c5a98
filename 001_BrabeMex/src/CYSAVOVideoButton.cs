/*
 * Sets up a button that labels itself with a video clip's name and, when clicked, selects that
 * clip on the player.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Video;

public class CYSAVOVideoButton : MonoBehaviour
{
    [SerializeField]private TextMeshProUGUI title;

    [SerializeField]private Button button;
    [SerializeField] private CYSAVOLocalizationPlayer player;

    public void Init(VideoClip v)
    {
      title.text = v.name;
      // AddListener adds to any existing listeners rather than replacing them.
      button.onClick.AddListener(() => {player.SetCurrentVideo(v);});
      this.gameObject.SetActive(true);
    }

}
