using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daybreak.Core.Graphics;
using Daybreak.Core.Graphics.Particles;

namespace Daybreak.Core.Scene {
    public abstract class PipelineBehavior {

        /// <summary>
        /// Limit for pipeline behaviors used within the engine.
        /// You can still create additional types for your games and exceed this limit,
        /// but they will be slightly slower because of this implementation.
        /// </summary>
        public static int Limit = 60;
        /// <summary>
        /// Shared by every OfType&lt;T&gt;. Each closed generic type takes the next value once,
        /// when its static field is initialized, so indices follow initialization order, not
        /// declaration order.
        /// </summary>
        private static int BehaviorTypeCounter = 0;

        // Empty in this base class so subclasses don't have to override it unless
        // they want to.
        protected internal virtual void OnAddToEntity(Entity entity) {
        }

        /// <summary>
        /// Descendants should use this class to define/index custom behavior types.
        /// </summary>
        /// <typeparam name="T">The behavior type this index is for.</typeparam>
        public class OfType<T> where T : PipelineBehavior {
            /// <summary>
            /// Generic statics exist once per closed type, so each T keeps one fixed index.
            /// </summary>
            public static readonly int Index = BehaviorTypeCounter++;
        }
    }

    public delegate void MessageHandler<T>(Entity owner, ref T msg, int level) where T : struct, IMessage;

    /// <summary>
    /// A node made of pipeline behaviours, one of each type, which react to the messages the
    /// entity dispatches.
    /// </summary>
    public class Entity : Node, IMessageMonitor {
        public readonly string Name;

        private readonly PipelineBehavior[] _behaviors = new PipelineBehavior[PipelineBehavior.Limit];
        private readonly Dictionary<int, PipelineBehavior> _extraBehaviors = new Dictionary<int, PipelineBehavior>();
        private readonly Dictionary<Type, Delegate> _handlers = new Dictionary<Type, Delegate>();

        public Entity(string name) {
            Name = name;
        }

        /// <summary>
        /// Stores the behaviour at its type's index, where one of the same type is replaced, and
        /// lets it listen for messages. Indices past Limit go to a slower store.
        /// </summary>
        public void AddAttribute<T>(T behavior) where T : PipelineBehavior {
            int index = PipelineBehavior.OfType<T>.Index;
            if (index < _behaviors.Length)
                _behaviors[index] = behavior;
            else
                _extraBehaviors[index] = behavior;
            behavior.OnAddToEntity(this);
        }

        public T Get<T>() where T : PipelineBehavior {
            int index = PipelineBehavior.OfType<T>.Index;
            if (index < _behaviors.Length)
                return (T)_behaviors[index];
            PipelineBehavior behavior;
            _extraBehaviors.TryGetValue(index, out behavior);
            return (T)behavior;
        }

        public void ListenFor<T>(MessageHandler<T> handler) where T : struct, IMessage {
            Delegate handlers;
            _handlers.TryGetValue(typeof(T), out handlers);
            _handlers[typeof(T)] = Delegate.Combine(handlers, handler);
        }

        /// <summary>
        /// Calls the handlers for T in the order they were added; each sees what the ones before
        /// it wrote into the message.
        /// </summary>
        public void Dispatch<T>(Entity owner, ref T msg, int level) where T : struct, IMessage {
            Delegate handlers;
            if (_handlers.TryGetValue(typeof(T), out handlers))
                ((MessageHandler<T>)handlers)(owner, ref msg, level);
        }

        public override string ToString() {
            return Name;
        }
    }
}

namespace Daybreak.Core.Scene.Pipeline {

    public class VisualParticles : PipelineBehavior {

        public ParticleSystem Particles;
        public BoundingSphere BSphere;


        /// <summary>
        /// Initialize runs before LoadGraphicsContent, and both run here, so the system is ready
        /// before any entity attaches it.
        /// </summary>
        public VisualParticles(ParticleSystem ps) {
            Particles = ps;
            ps.Initialize();

            ps.LoadGraphicsContent(true);
        }

        // Hook up messages.
        protected internal override void OnAddToEntity(Entity entity) {
            entity.ListenFor<RenderMessage>(OnRender);
            entity.ListenFor<UpdateBoundsMessage>(OnUpdateBounds);
            entity.ListenFor<UpdateMessage>(OnUpdate);
        }

        /// <summary>
        /// Nothing is drawn here. The matrix is stored on the system, and the system is queued on
        /// the scene's deferred list.
        /// </summary>
        private void OnRender(Entity owner, ref RenderMessage msg, int level) {
            Particles.WVPMatrix = msg.WorldViewProjection;
            msg.Scene.DeferredList.Add(Particles);
        }

        public void OnUpdate(Entity owner, ref UpdateMessage msg, int level) {
            Particles.Update(msg.Time);
        }

        public void OnUpdateBounds(Entity owner, ref UpdateBoundsMessage msg, int level) {
        }
    }

    public class VisualMaterial : PipelineBehavior {

        public ICustomMaterial Material;

        public VisualMaterial(ICustomMaterial material) {
            Material = material;
        }

        // Hook up messages.
        protected internal override void OnAddToEntity(Entity entity) {
            entity.ListenFor<RenderMessage>(OnRender);
        }

        /// <summary>
        /// Writes a shared pipeline slot, not per-entity state. The value stays until another
        /// handler overwrites it.
        /// </summary>
        private void OnRender(Entity owner, ref RenderMessage msg, int level) {
            Pipeline<CurrentMaterial>.Parameter.Material = Material;
            HtmlLog.LogCurrentMethod(owner);
        }
    }
}
