/*
 * Single-method contract for on-demand registration.
 */
namespace TelegramSystem
{
    public interface ILazyTelegram
    {
        void LazyRegister();
    }
}
