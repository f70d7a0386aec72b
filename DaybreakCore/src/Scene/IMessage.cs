/*
 * Contract for messages that notify an entity at a given level.
 */
namespace Daybreak.Core.Scene
{
    public interface IMessage
    {
        bool IsGlobal { get; }
        void Notify(Entity entity, int level);
    }
}
