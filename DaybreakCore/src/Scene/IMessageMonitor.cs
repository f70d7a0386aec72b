/*
 * Dispatches struct messages by reference, avoiding copies, for an owning entity.
 */
namespace Daybreak.Core.Scene
{
    public interface IMessageMonitor
    {
        void Dispatch<T>(Entity owner, ref T msg, int level) where T : struct, IMessage;
    }
}
