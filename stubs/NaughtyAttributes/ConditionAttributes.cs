// Stands in for NaughtyAttributes' ShowIf, HideIf, EnableIf, DisableIf and EConditionOperator: inspector conditions on members.
using System;

namespace NaughtyAttributes
{
    public enum EConditionOperator { And, Or }

    public abstract class ConditionAttributeBase : Attribute
    {
        public string[] Conditions { get; private set; }
        public EConditionOperator ConditionOperator { get; private set; }
        public object EnumValue { get; private set; }
        public bool Inverted { get; protected set; }

        protected ConditionAttributeBase(string condition) { Conditions = new[] { condition }; }
        protected ConditionAttributeBase(EConditionOperator conditionOperator, params string[] conditions)
        {
            ConditionOperator = conditionOperator;
            Conditions = conditions;
        }
        protected ConditionAttributeBase(string enumName, object enumValue) : this(enumName) { EnumValue = enumValue; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ShowIfAttribute : ConditionAttributeBase
    {
        public ShowIfAttribute(string condition) : base(condition) { }
        public ShowIfAttribute(EConditionOperator conditionOperator, params string[] conditions) : base(conditionOperator, conditions) { }
        public ShowIfAttribute(string enumName, object enumValue) : base(enumName, enumValue) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class HideIfAttribute : ConditionAttributeBase
    {
        public HideIfAttribute(string condition) : base(condition) { Inverted = true; }
        public HideIfAttribute(EConditionOperator conditionOperator, params string[] conditions) : base(conditionOperator, conditions) { Inverted = true; }
        public HideIfAttribute(string enumName, object enumValue) : base(enumName, enumValue) { Inverted = true; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class EnableIfAttribute : ConditionAttributeBase
    {
        /// <summary>
        /// Takes one condition only, unlike NaughtyAttributes' EnableIf, which also takes an
        /// operator with several conditions, or an enum name and value.
        /// </summary>
        public EnableIfAttribute(string condition) : base(condition) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class DisableIfAttribute : ConditionAttributeBase
    {
        /// <summary>
        /// One condition only as well, unlike NaughtyAttributes' DisableIf, which also has those
        /// two forms.
        /// </summary>
        public DisableIfAttribute(string condition) : base(condition) { Inverted = true; }
    }
}
