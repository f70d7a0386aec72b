using Daybreak.Core.Scene.Pipeline;

namespace Daybreak.Core.Scene
{
    /// <summary>
    /// The one attribute of type T that the scenes and behaviours share with the effects.
    /// </summary>
    public static class Pipeline<T> where T : PipelineAttribute, new()
    {
        public static readonly T Parameter = new T();
    }
}
