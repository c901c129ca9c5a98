/*
 * Builds a random right-triangle area question, shows it with its base and height labels, and
 * stores the expected answer. CheckAnswer compares the text of an object placed on a point with
 * that answer and tells the gameboard whether it was correct. Start only acts on the TriangleArea
 * flag.
 */
using UnityEngine;
using Autohand;
using TMPro;
using Photon.Pun;

public class GeometryVariableShuffler : MonoBehaviour
{

    [SerializeField] private Gameboard gameBoard;
    [Tooltip("Select the type of question for this gameboard.")]
    [SerializeField] private bool TriangleArea;
    [SerializeField] private bool TriangleAreaWithVariableBaseAndHeight;
    [SerializeField] private bool AngleCalculation;
    [SerializeField] private bool UnknownSideLength;
    [SerializeField] private bool AreaComparison;
    [SerializeField] private bool AngleCalculationWithVariables;
    public int BaseUnit;
    public int HeightUnit;
    [SerializeField] private TextMeshProUGUI QuestionText;
    [SerializeField] private TextMeshProUGUI BaseUnitText;
    [SerializeField] private TextMeshProUGUI HeightUnitText;
    
    public float answer;
    void Start()
    {
        if(TriangleArea)
        {
            TriangleAreaSetup();
        }
    }

    private void TriangleAreaSetup()
    {
        // The integer overload of Random.Range excludes its maximum, so each value falls between 1
        // and 9.
        BaseUnit = Random.Range(1, 10);
        HeightUnit = Random.Range(1, 10);
        QuestionText.text = "Given a right triangle with base b = " + BaseUnit.ToString() + " units and height h = " + HeightUnit.ToString() + " units, what is the area of the triangle?";
        answer = BaseUnit * HeightUnit * 0.5f;
        BaseUnitText.text = BaseUnit.ToString();
        HeightUnitText.text = HeightUnit.ToString();
    }

    public void CheckAnswer(PlacePoint p)
    {
        // This is an exact string match against the invariant-culture answer. For example, base 3
        // and height 5 give 7.5, so the placed text must read "7.5", while base 4 and height 6
        // must read "12".
        if(p.GetPlacedObject().GetComponent<TextMeshProUGUI>().text == answer.ToString(System.Globalization.CultureInfo.InvariantCulture))
        {
            gameBoard.CorrectAnswer();
        }
        else
        {
            gameBoard.IncorrectAnswer();
        }
    }


}
