/*
 * Contracts for toolkit components that receive networked floats or opcodes, or initialize with an
 * order value and report when done.
 */
namespace BrabeMex.CreatorToolkit
{
    public interface ICreatorToolkitFloatSynced
    {
        void ReceiveNetworkedFloat(float value);
    }

    public interface ICreatorToolkitInitialization
    {
        int InitializationOrder { get; }
        bool ToolkitInitialized { get; }
        void InitializeToolkit();
    }

    public interface ICreatorToolkitNetworked
    {
        void ReceiveNetworked(int opcode);
    }
}
