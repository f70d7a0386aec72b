using System;
using System.Collections.Generic;

namespace Daybreak.Core.Scene
{
    /// <summary>
    /// Base of the scene's elements, which relations and visitors work on. The engine relates no
    /// nodes itself, so a scene's messages reach its root entity.
    /// </summary>
    public abstract class Node
    {
    }

    public delegate void MessageHandler<T>(Entity owner, ref T msg, int level) where T : struct, IMessage;

    /// <summary>
    /// A node made of pipeline behaviours, one of each type, which react to the messages the
    /// entity dispatches.
    /// </summary>
    public class Entity : Node, IMessageMonitor
    {
        public readonly string Name;

        private readonly PipelineBehavior[] _behaviors = new PipelineBehavior[PipelineBehavior.Limit];
        private readonly Dictionary<int, PipelineBehavior> _extraBehaviors = new Dictionary<int, PipelineBehavior>();
        private readonly Dictionary<Type, Delegate> _handlers = new Dictionary<Type, Delegate>();

        public Entity(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Stores the behaviour at its type's index, where one of the same type is replaced, and
        /// lets it listen for messages. Indices past Limit go to a slower store.
        /// </summary>
        public void AddAttribute<T>(T behavior) where T : PipelineBehavior
        {
            int index = PipelineBehavior.OfType<T>.Index;
            if (index < _behaviors.Length)
                _behaviors[index] = behavior;
            else
                _extraBehaviors[index] = behavior;
            behavior.OnAddToEntity(this);
        }

        public T Get<T>() where T : PipelineBehavior
        {
            int index = PipelineBehavior.OfType<T>.Index;
            if (index < _behaviors.Length)
                return (T)_behaviors[index];
            PipelineBehavior behavior;
            _extraBehaviors.TryGetValue(index, out behavior);
            return (T)behavior;
        }

        public void ListenFor<T>(MessageHandler<T> handler) where T : struct, IMessage
        {
            Delegate handlers;
            _handlers.TryGetValue(typeof(T), out handlers);
            _handlers[typeof(T)] = Delegate.Combine(handlers, handler);
        }

        /// <summary>
        /// Calls the handlers for T in the order they were added; each sees what the ones before
        /// it wrote into the message.
        /// </summary>
        public void Dispatch<T>(Entity owner, ref T msg, int level) where T : struct, IMessage
        {
            Delegate handlers;
            if (_handlers.TryGetValue(typeof(T), out handlers))
                ((MessageHandler<T>)handlers)(owner, ref msg, level);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
