/*
 * Copies the value referenced by input b into the reference of input a when flowed, then flows
 * onSet.
 */
namespace Pelvotia
{
    public class SetVariableNode : AbstractNode
    {
        public FlowInputSocket set;
        public FlowOutputSocket onSet;

        public ReferenceInputSocket a;
        public ReferenceInputSocket b;

        protected override void Start()
        {
            base.Start();

            set.onFlow.AddListener(() =>
            {
                var aValue = a.GetSocketValue();
                var bValue = b.GetSocketValue();

                // A missing or destroyed a aborts with no flow.
                if (!(aValue as UnityEngine.Component)) return;
                if (!(bValue as UnityEngine.Component))
                {
                    var type = aValue.GetReferenceType();
                    // With no b, a is reset to its type's default: a zeroed instance for value
                    // types, such as 0 for an int, and null otherwise; onSet is not flowed in this
                    // case.
                    var defaultValue = type.IsValueType ? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type) : null;
                    aValue.SetRefValue(defaultValue);
                    return;
                }

                aValue.SetRefValue(bValue.GetRefValue());
                onSet.Flow();
            });
        }
    }
}
