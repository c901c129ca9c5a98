/*
 * Tracks the current chapter, starting at 1: checkCurrentChapter only compares, while
 * checkNextChapter also advances the counter on a match, so each chapter can advance it once.
 */
using UnityEngine;

public class IndicatorManager : MonoBehaviour
{
    public int currentChapterNum = 1;

    public bool checkCurrentChapter(int chapter)
    {
        if (currentChapterNum == chapter)
            return true;
        else
            return false;
    }

    public bool checkNextChapter(int chapter)
    {
        if (currentChapterNum == chapter)
        {
            currentChapterNum++;
            return true;
        } else
        {
            return false;
        }
    }

    public void ResetChapter()
    {
        currentChapterNum = 1;
    }
}
