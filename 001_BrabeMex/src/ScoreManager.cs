/*
 * Asset holding an integer score that anyone can read but only this class can write; Init just
 * resets it to zero.
 */
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(menuName = "Score Manager")]
public class ScoreManager : ScriptableObject
{
    private int _score;
    public int score { get => _score; private set => _score = value; }

    public void ResetScore()
    {
        _score = 0;
    }

    public void Init()
    {
        ResetScore();
    }
}
