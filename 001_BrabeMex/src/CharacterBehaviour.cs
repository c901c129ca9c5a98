/*
 * Describes one configurable AI step that either waits or holds a UnityEvent to invoke, with
 * inspector fields shown or hidden by NaughtyAttributes conditions. For predicate waits, the
 * inspector offers a dropdown of parameterless public methods on predicateTarget. InitBehaviour
 * then binds the chosen method into a Func<bool> that compares its result against the configured
 * value. Wait is a coroutine; for WAIT_UNTIL and WAIT_WHILE to use the predicate it must run after
 * InitBehaviour, otherwise those waits end at once. Validate resets every field that the current
 * mode and wait type do not use.
 */
using System;
using System.Collections;
using System.Reflection;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class CharacterBehaviour
{
    /// <summary>
    /// WAIT runs the Wait coroutine; INVOKE carries aiEvent and uses no wait fields, which Validate
    /// enforces.
    /// </summary>
    public enum BehaviourType
    {
        WAIT,
        INVOKE
    }
    public enum BooleanComparator
    {
        TRUE,
        FALSE
    }
    /// <summary>
    /// NONE ends Wait immediately. WAIT_UNTIL resumes once the predicate returns true and
    /// WAIT_WHILE once it returns false. WAIT_FOR_SECONDS ignores the predicate and uses seconds.
    /// </summary>
    public enum WaitType
    {
        NONE,
        WAIT_UNTIL,
        WAIT_WHILE,
        WAIT_FOR_SECONDS
    }
    
    public enum NumericComparator
    { 
        EQUALS,
        NOT_EQUALS,
        GREATER_THAN,
        LESS_THAN,
        GREATER_THAN_OR_EQUAL,
        LESS_THAN_OR_EQUAL,
    }
    
    public string debugOut;
    public BehaviourType mode;
    [ShowIf("ModeIsWait")]
    [AllowNesting]
    public WaitType waitType;
    /// <summary>
    /// Any Unity object whose type declares the method named by targetMethod; null leaves both the
    /// dropdown and the predicate empty.
    /// </summary>
    [ShowIf(EConditionOperator.And, "ModeIsWait", "WaitIsNotNone", "IsWaitNotTime")]
    [AllowNesting]
    public UnityEngine.Object predicateTarget;
    /// <summary>
    /// Holds the raw reflected method name (for a property, its get_ accessor name), not the
    /// dropdown label, so Type.GetMethod can resolve it later.
    /// </summary>
    [ShowIf(EConditionOperator.And, "IsModeWait", "IsTargetValid")]
    [Dropdown("GetTargetMethods")]
    [AllowNesting]
    public string targetMethod;
    [ShowIf(EConditionOperator.And, "IsModeWait", "IsTargetBool")]
    [AllowNesting]
    public BooleanComparator boolComparison;
    [ShowIf(EConditionOperator.And, "IsModeWait", "IsTargetNum")]
    [AllowNesting]
    public NumericComparator numComparison;
    [ShowIf(EConditionOperator.And, "IsModeWait", "IsTargetFloat")]
    [AllowNesting]
    public float floatValue;
    [ShowIf(EConditionOperator.And, "IsModeWait", "IsWaitTime")]
    [AllowNesting]
    [Min(0)]
    public float seconds;
    [ShowIf(EConditionOperator.And, "IsModeWait", "IsTargetInt")]
    [AllowNesting]
    public int intValue;

    [ShowIf("ModeIsInvoke")]
    [AllowNesting]
    public AIEvent aiEvent;

    /// <summary>
    /// The ShowIf and Dropdown attributes refer to these members by their string names, so renaming
    /// one requires updating the attribute arguments too.
    /// </summary>
    private bool ModeIsWait => mode == BehaviourType.WAIT;
    private bool ModeIsInvoke => mode == BehaviourType.INVOKE;
    private bool WaitIsNotNone => waitType != WaitType.NONE;
    private bool IsTargetValid => predicateTarget != null;
    private bool HasTarget => !string.IsNullOrEmpty(targetMethod);
    private bool IsWaitTime => waitType == WaitType.WAIT_FOR_SECONDS;
    private bool IsWaitNotTime => waitType != WaitType.WAIT_FOR_SECONDS;
    /// <summary>
    /// HasTarget is tested before GetTargetInfo because Type.GetMethod throws on a null name, and
    /// the &amp;&amp; chain stops before reaching it.
    /// </summary>
    private bool IsTargetBool => IsTargetValid && HasTarget && GetTargetInfo != null && GetTargetInfo.ReturnType == typeof(bool);
    private bool IsTargetFloat => IsTargetValid && HasTarget && GetTargetInfo != null && GetTargetInfo.ReturnType == typeof(float);
    private bool IsTargetInt => IsTargetValid && HasTarget && GetTargetInfo != null && GetTargetInfo.ReturnType == typeof(int);
    private bool IsTargetNum => IsTargetFloat || IsTargetInt;
    private DropdownList<string> GetTargetMethods => GetMethods(predicateTarget);
    private MethodInfo GetTargetInfo => predicateTarget.GetType().GetMethod(targetMethod);

    /// <summary>
    /// Builds the dropdown entries: each public instance method with no parameters that returns
    /// int, float or bool becomes one entry whose value is the method name. Example: a bool
    /// property IsOpen appears through its accessor get_IsOpen and is labelled with the return
    /// type's code name followed by IsOpen, while a float method GetSpeed is labelled with the code
    /// name followed by GetSpeed().
    /// </summary>
    private static DropdownList<string> GetMethods(UnityEngine.Object target)
    {
        // The first entry maps to an empty string, so picking None leaves HasTarget false and
        // hides the comparison fields.
        var result = new DropdownList<string> { { "None", "" } };
        if (target == null)
            return result;
        
        var methodInfos = target.GetType().GetMethods();

        foreach (var methodInfo in methodInfos)
        {
            if (!methodInfo.IsPublic || methodInfo.IsStatic) 
                continue;
            
            if (methodInfo.ReturnType != typeof(int) && methodInfo.ReturnType != typeof(float) && methodInfo.ReturnType != typeof(bool))
                continue;
            
            if (methodInfo.GetParameters().Length != 0)
                continue;
            
            // Accessor names are shown without their four-character prefix, since name[4..] drops
            // get_.
            var isGet = methodInfo.Name.StartsWith("get_") || methodInfo.Name.StartsWith("set_");
            var returnType = ReflectionNameUtils.GetCodeName(methodInfo.ReturnType.Name);
            result.Add(returnType + " " + (isGet ? methodInfo.Name[4..] : methodInfo.Name + "()"), methodInfo.Name);
        }
        return result;
    }

    /// <summary>
    /// The predicate handed to WaitUntil or WaitWhile; it stays null until InitBehaviour finds a
    /// bool, int or float method.
    /// </summary>
    private Func<bool> _toInvoke;
    /// <summary>
    /// Typed delegate bound to the target method, stored as Delegate so one field serves all three
    /// return types; it is called through DynamicInvoke, which returns the result boxed.
    /// </summary>
    private Delegate _invokeDelegate;

    /// <summary>
    /// Must be called before Wait for predicate waits. It returns without assigning anything when
    /// there is no target, when the named method is not found, or when that method returns a type
    /// other than bool, int or float.
    /// </summary>
    public void InitBehaviour()
    {
        if (predicateTarget == null) return;
        
        var methodInfo = predicateTarget.GetType().GetMethod(targetMethod);
        
        if (methodInfo == null) return;
        Debug.LogError("initializing behaviour");
        if (methodInfo.ReturnType == typeof(bool))
        {
            // CreateDelegate binds the method to predicateTarget as its instance, which turns a
            // parameterless instance method into a Func<bool>.
            _invokeDelegate = Delegate.CreateDelegate(typeof(Func<bool>), predicateTarget, methodInfo) as Func<bool>;
            _toInvoke = () =>
            {
                // The boxed result is unboxed with as; a null result falls back to false.
                var raw = (_invokeDelegate.DynamicInvoke() as bool?) ?? false;
                Debug.LogError("RESULT:" + raw);
                // The comparison fields are read each time the predicate runs, not captured at
                // init, so later inspector changes apply. Example: with FALSE selected and a
                // method returning false, the predicate returns true and WaitUntil resumes.
                return boolComparison switch
                {
                    BooleanComparator.TRUE => raw == true,
                    BooleanComparator.FALSE => raw == false,
                    _ => false
                };
            };
            Debug.Log("SET BOOL INVOKE FOR " + predicateTarget.name + " " + targetMethod);
            return;
        }

        if (methodInfo.ReturnType == typeof(int))
        {
            _invokeDelegate = Delegate.CreateDelegate(typeof(Func<int>), predicateTarget, methodInfo) as Func<int>;
            _toInvoke = () =>
            {
                var raw = (_invokeDelegate.DynamicInvoke() as int?) ?? 0;
                Debug.LogError("RESULT:" + raw);
                // Example: GREATER_THAN with intValue 3 and a method returning 5 yields true; a
                // method returning 3 yields false.
                return numComparison switch
                {
                    NumericComparator.EQUALS => raw == intValue,
                    NumericComparator.NOT_EQUALS => raw != intValue,
                    NumericComparator.GREATER_THAN => raw > intValue,
                    NumericComparator.LESS_THAN => raw < intValue,
                    NumericComparator.GREATER_THAN_OR_EQUAL => raw >= intValue,
                    NumericComparator.LESS_THAN_OR_EQUAL => raw <= intValue,
                    _ => false
                };
            };
            Debug.Log("SET INT INVOKE FOR " + predicateTarget.name + " " + targetMethod);
            return;
        }

        if (methodInfo.ReturnType == typeof(float))
        {
            _invokeDelegate = Delegate.CreateDelegate(typeof(Func<float>), predicateTarget, methodInfo) as Func<float>;
            _toInvoke = () =>
            {
                var raw = (_invokeDelegate.DynamicInvoke() as float?) ?? 0;
                Debug.LogError("RESULT:" + raw);
                // EQUALS and NOT_EQUALS use Mathf.Approximately so tiny rounding differences still
                // count as equal; the ordered comparisons are exact.
                return numComparison switch
                {
                    NumericComparator.EQUALS => Mathf.Approximately(raw, floatValue),
                    NumericComparator.NOT_EQUALS => !Mathf.Approximately(raw, floatValue),
                    NumericComparator.GREATER_THAN => raw > floatValue,
                    NumericComparator.LESS_THAN => raw < floatValue,
                    NumericComparator.GREATER_THAN_OR_EQUAL => raw >= floatValue,
                    NumericComparator.LESS_THAN_OR_EQUAL => raw <= floatValue,
                    _ => false
                };
            };
            Debug.Log("SET FLOAT INVOKE FOR " + predicateTarget.name + " " + targetMethod);
        }
    }
    
    /// <summary>
    /// Coroutine that yields one Unity wait instruction chosen by waitType; every path then jumps
    /// to NONE and ends.
    /// </summary>
    public IEnumerator Wait()
    {
        var isValid = predicateTarget != null;
        var hasInvokeDelegate = _toInvoke != null;
        // A predicate wait needs both a target and a built predicate; if either is missing, the
        // coroutine ends without waiting.
        var canUse = isValid && hasInvokeDelegate;
        Debug.LogError("WAITING:" + waitType + " VALID: " + canUse);
        Debug.LogWarning("Target Valid: " + isValid + " Invoke Present: " + hasInvokeDelegate);
        switch (waitType)
        {
            case WaitType.WAIT_UNTIL:
                if (!canUse) goto case WaitType.NONE;
                // Unity evaluates _toInvoke each frame until it returns true.
                yield return new WaitUntil(_toInvoke);
                goto case WaitType.NONE;
            case WaitType.WAIT_WHILE:
                if (!canUse) goto case WaitType.NONE;
                yield return new WaitWhile(_toInvoke);
                goto case WaitType.NONE;
            case WaitType.WAIT_FOR_SECONDS:
                // Time waits need no predicate, so canUse is not checked here.
                yield return new WaitForSeconds(seconds);
                goto case WaitType.NONE;
            case WaitType.NONE:
                yield break;
            // Reached only for a waitType value outside the declared enum members.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Wrapper around the UnityEvent that INVOKE mode exposes in the inspector.
    /// </summary>
    [Serializable]
    public class AIEvent
    {
        public UnityEvent toInvoke;
    }

    /// <summary>
    /// Clears the fields that the current mode and wait type do not use, so values left from
    /// another setup do not remain.
    /// </summary>
    public void Validate()
    {
        switch (mode)
        {
            case BehaviourType.WAIT: 
                switch (waitType)
                {
                    // NONE uses nothing, so both the predicate fields and the time field return to
                    // their defaults.
                    case WaitType.NONE:
                        predicateTarget = null;
                        targetMethod = null;
                        boolComparison = BooleanComparator.TRUE;
                        numComparison = NumericComparator.EQUALS;
                        intValue = 0;
                        floatValue = 0;
                        seconds = 0;
                        break;
                    // Predicate waits keep their target and comparison settings and only drop the
                    // time.
                    case WaitType.WAIT_UNTIL:
                        seconds = 0;
                        break;
                    case WaitType.WAIT_WHILE:
                        seconds = 0;
                        break;
                    // Time waits keep seconds and drop all predicate settings.
                    case WaitType.WAIT_FOR_SECONDS:
                        predicateTarget = null;
                        targetMethod = null;
                        boolComparison = BooleanComparator.TRUE;
                        numComparison = NumericComparator.EQUALS;
                        intValue = 0;
                        floatValue = 0;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Every WAIT mode replaces aiEvent with a fresh instance, which discards any
                // listeners set up for INVOKE.
                aiEvent = new AIEvent();
                break;
            // INVOKE keeps aiEvent and resets every wait field, including setting waitType to
            // NONE.
            case BehaviourType.INVOKE:
                waitType = WaitType.NONE;
                predicateTarget = null;
                targetMethod = null;
                boolComparison = BooleanComparator.TRUE;
                numComparison = NumericComparator.EQUALS;
                intValue = 0;
                floatValue = 0;
                seconds = 0;
                break;
            default: throw new ArgumentOutOfRangeException();
        }
    }
}
