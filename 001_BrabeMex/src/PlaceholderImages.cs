/*
 * Holds placeholder textures and a sprite assigned in the inspector and exposes them through
 * static properties. The first instance to wake becomes Instance, and each property returns null
 * when no live instance exists.
 */
using UnityEngine;

public class PlaceholderImages : MonoBehaviour
{
    public static PlaceholderImages Instance;
    [SerializeField] Texture2D blank;
    [SerializeField] Texture2D globalTraveler;
    [SerializeField] Texture2D generic1x1;
    [SerializeField] Texture2D generic16x9;
    [SerializeField] Texture2D spawnable;
    [SerializeField] Texture2D layout;
    [SerializeField] Texture2D image;
    [SerializeField] Texture2D video;
    [SerializeField] Texture2D music;
    [SerializeField] Texture2D model;
    
    [SerializeField] Texture2D pdf;
    [SerializeField] Texture2D quiz;
    [SerializeField] Sprite featured;
    
    void Awake()
    {
        // A later copy destroys its whole GameObject, so the first one keeps serving the static
        // properties.
        if (Instance == null)
        {
            Instance = this;
            return;
        }
        
        Destroy(gameObject);
    }

    /// <summary>
    /// Unity's bool check on Instance is false both for null and for a destroyed object.
    /// </summary>
    public static Texture2D Blank => Instance ? Instance.blank : null;
    
    public static Sprite Featured => Instance ? Instance.featured : null;

    public static Texture2D GlobalTraveler => Instance ? Instance.globalTraveler : null;
    public static Texture2D Generic1x1 => Instance ? Instance.generic1x1 : null;
    /// <summary>
    /// Returns the generic16x9 texture.
    /// </summary>
    public static Texture2D Generic16x19 => Instance ? Instance.generic16x9 : null;
    public static Texture2D Spawnable => Instance ? Instance.spawnable : null;
    public static Texture2D Layout => Instance ? Instance.layout : null;
    public static Texture2D Image => Instance ? Instance.image : null;
    public static Texture2D Video => Instance ? Instance.video : null;
    public static Texture2D Music => Instance ? Instance.music : null;
    public static Texture2D Model => Instance ? Instance.model : null;
    public static Texture2D Pdf => Instance ? Instance.pdf : null;
    public static Texture2D Quiz => Instance ? Instance.quiz : null;

}
