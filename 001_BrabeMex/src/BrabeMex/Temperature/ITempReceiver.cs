/*
 * Declares a callback for objects that receive a new temperature value.
 */
namespace BrabeMex.Temperature
{
    public interface ITempReceiver
    {
        void OnTempChanged(float temperature);
    }
}
