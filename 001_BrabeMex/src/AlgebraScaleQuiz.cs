/*
 * Holds the settings for a scale quiz: how many problems to make, a difficulty from 0 to 5, two
 * scales and a list for AlgebraScaleProblem entries. GenerateQuiz loops once per requested
 * problem.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlgebraScaleQuiz : MonoBehaviour
{
    [SerializeField]
    private int problemCount;

    [SerializeField, Range(0, 5)]
    private int quizDifficulty;

    [SerializeField]
    private AlgebraScale scaleA, scaleB;

    private Transform spawnPoint;
    private List<AlgebraScaleProblem> problemSet = new List<AlgebraScaleProblem>();

    public void GenerateQuiz()
    {
        for (int i = 0; i < problemCount; i++)
        {
            
        }
    }
}
