/*
 * Asset holding a welcome quote's text and its translation key.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WelcomeQuote", menuName = "ScriptableObjects/WelcomeQuote")]
public class WelcomeQuote : ScriptableObject
{
    [TextArea(3,10)]
    public string quote;

    public string translationKey;
}
