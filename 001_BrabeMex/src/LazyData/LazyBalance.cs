/*
 * Holds static excess and deficit flags for memory, compute and render, all false with private
 * setters, plus a public Excess mode that defaults to Memory.
 */
namespace LazyData
{
    public static class LazyBalance
    {
        public enum BalanceMode
        {
            CPU,
            GPU,
            Memory
        }
        
        public static bool MemoryExcess { get; private set; } = false;
        public static bool ComputeExcess { get; private set; } = false;
        public static bool RenderExcess { get; private set; } = false;
        public static bool MemoryDeficit { get; private set; } = false;
        public static bool ComputeDeficit { get; private set; } = false;
        public static bool RenderDeficit { get; private set; } = false;

        public static BalanceMode Excess = BalanceMode.Memory;
    }
}
