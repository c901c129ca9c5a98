/*
 * Serializable quiz answer made of a label and a flag for whether it is correct.
 */
using System;

[Serializable]
public struct FertilizationQuizAnswer
{
    public string label;
    public bool isCorrect;
}
