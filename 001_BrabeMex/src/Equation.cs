using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Equation to be solved, equation consists of terms which can be added or subtracted
/// </summary>
[Serializable]
public class Term
{
    public int coefficient;
    public GameObject obj;
    public bool mystery;
    public bool isLeft;

    /// <summary>
    /// Ctor that has an object instead of separate values
    /// </summary>
    public Term(int coefficient_, GameObject obj_, bool isLeft_)
    {
        coefficient = coefficient_;
        obj = obj_;
        mystery = false;
        isLeft = isLeft_;
    }
}
public class Equation : MonoBehaviour
{
    /// <summary>
    /// TEXT SETTINGS
    /// </summary>
    public TextMeshPro text;
    public TextMeshPro valueText;
    public TextMeshPro unitText;

    /// <summary>
    /// CORRECT ANSWER SETTINGS
    /// </summary>
    public int correctNum;
    public AlgebraScaleObject correctObj;
    public bool onLeftArm;

    /// <summary>
    /// OTHER FIELDS
    /// </summary>
    public int currentNum;

    /// <summary>
    /// REFERENCE COLLECTION
    /// </summary>
    public EquationCollection collection;

    /// <summary>
    /// STATUS OF THE EQUATION
    /// </summary>
    public bool correct, submitted;

    /// <summary>
    /// VALUES THAT MAKE EQUATION, THESE TERMS
    /// </summary>
    public List<Term> leftSide = new List<Term>();
    public List<Term> rightSide = new List<Term>();

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Builds left and right terms from the given objects and picks the mystery term, returns false on failure
    /// </summary>
    public bool Generate(List<GameObject> leftObjects, List<GameObject> rightObjects, EquationCollection collection_, bool simpleMode)
    {
        int leftSum = 0, rightSum = 0;
        List<Term> canGetMysteryTerm = new List<Term>();
        List<Term> allTerms = new List<Term>();

        // A fresh unseeded generator per call; the upper bound of Next is exclusive, so passing
        // Count lets every listed object be picked.
        System.Random random = new System.Random();
        // Stops once the left sum reaches min; each pass removes the picked object, and the last
        // object left is kept for the right side.
        while (leftSum < collection_.min && leftObjects.Count > 1)
        {
            int index = random.Next(0, leftObjects.Count);
            GameObject obj = leftObjects[index];

            int maxCoefficient = collection_.max - leftSum;
            List<int> validCoefficients = new List<int>();
            int objectMass = GetCorrectObjectMass(collection_.unit, obj.GetComponent<AlgebraScaleObject>());
            // Largest count that keeps leftSum within max, rounded to nearest, so it can overshoot
            // by up to half an object. Example: max 50, leftSum 20, mass 12 gives 30/12 = 2.5,
            // rounded to 2.
            int sampleUpper = Mathf.RoundToInt((float)maxCoefficient / objectMass);
            for (int i = 1; i <= sampleUpper; i++)
            {
                // Only counts whose total mass is a multiple of commonDenominator are kept, so
                // filler objects can later make up any gap exactly.
                if ((objectMass * i) % collection_.commonDenominator == 0)
                {
                    validCoefficients.Add(i);
                }
            }

            //Generate a valid coefficient, add the object to a list of valid objects to make mystery object and update running sum
            if (validCoefficients.Count > 0)
            {
                //Generate a coefficient
                index = random.Next(0, validCoefficients.Count - 1);
                int coefficient = validCoefficients[index];

                //Add the object to term lists and count
                Term term = new Term(coefficient, obj, true);
                leftSide.Add(term);
                allTerms.Add(term);
                // Terms with coefficient 10 or more never become the mystery term.
                if (term.coefficient < 10) canGetMysteryTerm.Add(term);
                leftSum += coefficient * objectMass;

                // An object used on the left is taken off the right list so the same object never
                // appears on both sides.
                rightObjects.Remove(obj);
            }

            //Don't use again
            leftObjects.Remove(obj);
        }

        // Fills the right side until it matches the left sum or right objects run out.
        while (rightSum < leftSum && rightObjects.Count > 0)
        {
            //Pick random right term
            int index = random.Next(0, rightObjects.Count - 1);
            GameObject obj = rightObjects[index];

            //Get the number of things needed to make remainder
            int remainder = leftSum - rightSum;
            int objectMass = GetCorrectObjectMass(collection_.unit, obj.GetComponent<AlgebraScaleObject>());
            // Only an object that divides the remainder exactly, or leaves a leftover divisible by
            // commonDenominator, is used. Example: remainder 25, mass 10, denominator 5:
            // coefficient 2, leftover 5 filled by the common object.
            if (remainder >= objectMass && (remainder % objectMass == 0 || remainder % objectMass % collection_.commonDenominator == 0))
            {
                // Integer division drops the leftover, which the common-object step below fills.
                int coefficient = remainder / objectMass;

                //Add term to right
                Term term = new Term(coefficient, obj, false);
                rightSide.Add(term);
                allTerms.Add(term);
                if (term.coefficient < 10) canGetMysteryTerm.Add(term);
                rightSum += coefficient * objectMass;

                //Use common object to fill blank weight
                remainder = leftSum - rightSum;
                if(remainder > 0 && remainder % collection_.commonDenominator == 0)
                {
                    // Divides by commonDenominator but adds coefficient times the common object's
                    // converted mass, so the sum only balances when that mass equals
                    // commonDenominator.
                    coefficient = remainder / collection_.commonDenominator;

                    Term commonTerm = new Term(coefficient, collection_.commonObject, false);
                    rightSide.Add(commonTerm);
                    allTerms.Add(commonTerm);
                    objectMass = GetCorrectObjectMass(collection_.unit, collection_.commonObject.GetComponent<AlgebraScaleObject>());
                    rightSum += coefficient * objectMass;
                }         
            }

            //Don't use again
            rightObjects.Remove(obj);
        }

        //Pick the term that holds the answer
        if (rightSide.Count > 0 && rightSum == leftSum)
        {
            Term term = null;
            if (canGetMysteryTerm.Count > 0)
            {
                //choose a random candidate to make variable
                int index = random.Next(0, canGetMysteryTerm.Count - 1);
                term = canGetMysteryTerm[index];
                
                term.mystery = true;
            }
            else //otherwise use the term with the smallest coefficient
            {
                // When no candidate qualifies the smallest-coefficient term is chosen and marked
                // as mystery.
                term = allTerms.OrderBy(t => t.coefficient).FirstOrDefault();
                if (term != null) term.mystery = true;
            }

            //Save term info
            if (term != null)
            {
                correctObj = term.obj.GetComponent<AlgebraScaleObject>();
                correctNum = term.coefficient;
                onLeftArm = term.isLeft;
                this.collection = collection_;

                //Set unit label
                unitText.text = correctObj.objectName;
                SetEquationString(simpleMode);

                return true;
            }
            else
            {
                // Both sides are cleared on failure so the caller can retry on the same Equation
                // instance.
                rightSide.Clear();
                leftSide.Clear();
                return false; //failure condition
            }
        }
        else
        {
            //Could not spawn anything useful, or the sides do not balance
            rightSide.Clear();
            leftSide.Clear();
            return false; //failure condition
        }
    }

    /// <summary>
    /// Generates and shows string for the equation
    /// </summary>
    public void SetEquationString(bool simpleMode)
    {
        text.text = $"{GetTermsString(leftSide, simpleMode)} = {GetTermsString(rightSide, simpleMode)}";
    }

    /// <summary>
    /// Return a string for a collection of terms
    /// </summary>
    public string GetTermsString(List<Term> terms, bool simpleMode)
    {
        if (terms.Count > 0)
        {
            //Get terms string
            string termsString = "";
            int constantSum = 0; //constant value of simple mode
            for (int i = 0; i < terms.Count; i++)
            {
                if (terms[i].mystery)
                {
                    if (simpleMode)
                    {
                        AlgebraScaleObject obj = terms[i].obj.GetComponent<AlgebraScaleObject>();
                        // Simple mode shows the mystery term as its unit mass times X and folds
                        // all other terms into one constant.
                        termsString += GetCorrectObjectMass(collection.unit, obj).ToString() + "X";
                    }
                    else
                    {
                        termsString += $"X {terms[i].obj.name}";
                    }
                }
                else
                {
                    if (simpleMode)
                    {
                        AlgebraScaleObject obj = terms[i].obj.GetComponent<AlgebraScaleObject>();
                        constantSum += GetCorrectObjectMass(collection.unit, obj) * terms[i].coefficient;
                    }
                    else
                    {
                        termsString += $"{terms[i].coefficient} {terms[i].obj.name}";
                    }
                }

                if (i != terms.Count - 1 && !simpleMode) termsString += " + ";
            }

            if(simpleMode && constantSum > 0)
            {
                // A side with only the mystery term and no constants shows no plus sign.
                if (termsString.Length > 0) termsString += $" + {constantSum}";
                else termsString += constantSum;
            }

            return termsString;
        }
        else
        {
            // Shown when a side has no terms.
            return "Error generating terms";
        }
    }

    /// <summary>
    /// Get mass of an object in a different unit from the initial unit
    /// </summary>
    public int GetCorrectObjectMass(AlgebraScaleObject.Unit correctUnit, AlgebraScaleObject obj)
    {
        // Masses are rounded to whole units, so all sums and divisibility checks work on integers.
        if (obj.GetUnit == correctUnit)
        {
            return Mathf.RoundToInt(obj.GetMass());
        }

        float converted = AlgebraScale.GetConvertedValue(obj.GetUnit, correctUnit, obj.GetMass());
        return Mathf.RoundToInt(converted);
    }

    /// <summary>
    /// Update number of items on correct side
    /// </summary>
    public void UpdateValue(int value)
    {
        currentNum = value;
        valueText.text = currentNum.ToString();
    }

    /// <summary>
    /// Return list of object types used in left and right equations
    /// </summary>
    public List<AlgebraScaleObject> GetObjectTypes()
    {
        List<AlgebraScaleObject> objs = new List<AlgebraScaleObject>();
        foreach(Term t in leftSide)
        {
            AlgebraScaleObject obj = t.obj.GetComponent<AlgebraScaleObject>();
            if (!objs.Contains(obj))
            {
                objs.Add(obj);
            }
        }
        foreach (Term t in rightSide)
        {
            AlgebraScaleObject obj = t.obj.GetComponent<AlgebraScaleObject>();
            if (!objs.Contains(obj))
            {
                objs.Add(obj);
            }
        }

        return objs;
    }

    /// <summary>
    /// Serialize equation into array to be sent over RPC
    /// </summary>
    /// <param name="collectionIndex">Index of collection in generator list</param>
    /// <returns></returns>
    public int[] SerializeIntArray(int collectionIndex)
    {
        int count = leftSide.Count + rightSide.Count;
        // Layout: collection index, left count, right count, mystery index over left then right
        // terms, then one coefficient and object index pair per term. Example: 2 left and 1 right
        // terms give 3*2+4 = 10 ints.
        int[] array = new int[count * 2 + 4];

        array[0] = collectionIndex; //Set index of collection
        array[1] = leftSide.Count; //Length of left array
        array[2] = rightSide.Count; //Length of right arr

        int mysteryTerm = 0;
        List<Term> allTerms = new List<Term>(leftSide);
        allTerms.AddRange(rightSide);

        //Find the mystery term in both arrays
        for (int i = 0; i < allTerms.Count; i++)
        {
            if (allTerms[i].mystery)
            {
                // Defaults to 0 when no term is marked, so receivers then treat the first left
                // term as the mystery.
                mysteryTerm = i;
                break;
            }
        }
        array[3] = mysteryTerm; //Index of mystery term in list of terms

        int counter = 4;
        for (int i = 0; i < count; i++)
        {
            array[counter] = allTerms[i].coefficient;
            counter++;
            // Stores the object's index in collection.objects; gives -1 for an object not in that
            // list, such as a common object kept outside it.
            array[counter] = collection.objects.IndexOf(allTerms[i].obj);
            counter++;
        }

        return array;
    }

    /// <summary>
    /// Use array to repopulate equation correctly
    /// </summary>
    public void DeserializeIntArray(int[] array, EquationCollection collection_)
    {
        collection = collection_;
        int leftCount = array[1];
        int rightCount = array[2];
        int mysteryTerm = array[3];
        // The mystery index counts across left then right terms; it is rebased to the right list
        // when past the left count.
        bool onLeft = mysteryTerm < leftCount; //if the mystery term happened to be on the left

        if (!onLeft)
        {
            mysteryTerm -= leftCount;
        }

        for (int i = 0; i < leftCount; i++)
        {
            int coefficient = array[4 + (i * 2)];
            // Receivers must hold the same collections in the same order as the sender, or the
            // indices point at other objects.
            GameObject obj = collection.objects[array[5 + (i * 2)]];

            Term term = new Term(coefficient, obj, true);

            if (onLeft && i == mysteryTerm)
            {
                term.mystery = true;
                onLeftArm = true;
                correctObj = obj.GetComponent<AlgebraScaleObject>();
                correctNum = coefficient;
                unitText.text = correctObj.objectName;
            }

            leftSide.Add(term);
        }

        for (int i = 0; i < rightCount; i++)
        {
            int coefficient = array[4 + ((i + leftCount) * 2)];
            GameObject obj = collection.objects[array[5 + ((i + leftCount) * 2)]];

            Term term = new Term(coefficient, obj, false);

            if (!onLeft && i == mysteryTerm)
            {
                term.mystery = true;
                onLeftArm = false;
                correctObj = obj.GetComponent<AlgebraScaleObject>();
                correctNum = coefficient;
                unitText.text = correctObj.objectName;
            }

            rightSide.Add(term);
        }
    }
}
