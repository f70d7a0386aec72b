namespace Daybreak.Core.Scene
{
    /// <summary>
    /// Base of the scene's elements, which relations and visitors work on. The engine relates no
    /// nodes itself, so a scene's messages reach its root entity.
    /// </summary>
    public abstract class Node
    {
    }
}
