/*
 * Socket roles: receivers consume objects, senders produce them, values get and set one;
 * referenceables expose a typed reference value.
 */
namespace Pelvotia
{
    public interface IReceiver : ISocket
    {
        void Consume(object toConsume);
    }

    public interface IReferenceable
    {
        System.Type GetReferenceType();
        void SetRefValue(object newValue);
        object GetRefValue();
    }

    public interface ISender : ISocket
    {
        object Produce();
    }

    public interface IValue : ISocket
    {
        object Get();
        void Set(object newValue);
    }
}
