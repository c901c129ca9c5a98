/*
 * Callbacks for emptying and for pours starting or ending, both into this receiver and out to
 * another container.
 */
namespace BrabeMex.Fluids
{
    public interface IFluidEventReceiver
    {
        void OnEmpty();
        void OnStartBeingPouredIn(FluidContainer source);
        void OnEndBeingPouredIn(FluidContainer source);
        void OnStartPourInto(FluidContainer target);
        void OnEndPourInto(FluidContainer target);
    }
}
