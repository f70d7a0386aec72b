using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Daybreak.Core.Resources;
using Daybreak.Core.Scene;

namespace Daybreak.Core.Graphics
{
    /// <summary>
    /// A material: draws an entity's geometry.
    /// </summary>
    public interface ICustomMaterial
    {
        void Draw(Geometry geometry, Entity owner, ref RenderMessage msg);
    }

    /// <summary>
    /// Fills a shader parameter for the entity being drawn; the class names its semantic with
    /// ShaderSemanticAttribute.
    /// </summary>
    public interface IParameterUpdater
    {
        void Update(ShaderEffect.Parameter parameter, Entity owner, ref RenderMessage msg);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ShaderSemanticAttribute : Attribute
    {
        public ShaderSemanticAttribute(string semantic)
        {
            Semantic = semantic;
        }

        public string Semantic;
    }

    /// <summary>
    /// An effect whose parameters named by a shader semantic are filled by that semantic's
    /// updater before each draw.
    /// </summary>
    public class ShaderEffect : Effect
    {
        static readonly Dictionary<string, IParameterUpdater> Updaters = FindUpdaters();

        readonly List<Parameter> semanticParameters = new List<Parameter>();

        public ShaderEffect(GraphicsDevice device, EffectPool pool)
            : base(device, ShaderCode.Blank, CompilerOptions.None, pool)
        {
            foreach (KeyValuePair<string, IParameterUpdater> semantic in Updaters)
            {
                EffectParameter value = Parameters[semantic.Key];
                if (value != null)
                    semanticParameters.Add(new Parameter(value, semantic.Value));
            }
        }

        static Dictionary<string, IParameterUpdater> FindUpdaters()
        {
            Dictionary<string, IParameterUpdater> updaters = new Dictionary<string, IParameterUpdater>();
            foreach (Type type in typeof(ShaderEffect).Assembly.GetTypes())
                foreach (ShaderSemanticAttribute semantic in type.GetCustomAttributes(typeof(ShaderSemanticAttribute), false))
                    updaters.Add(semantic.Semantic, (IParameterUpdater)Activator.CreateInstance(type));
            return updaters;
        }

        /// <summary>
        /// Fills the semantic parameters for the entity, then draws the geometry once for each pass
        /// of the current technique.
        /// </summary>
        public void Draw(Geometry geometry, Entity owner, ref RenderMessage msg)
        {
            foreach (Parameter parameter in semanticParameters)
                parameter.Updater.Update(parameter, owner, ref msg);

            Begin();
            foreach (EffectPass pass in CurrentTechnique.Passes)
            {
                pass.Begin();
                geometry.Draw(GraphicsDevice);
                pass.End();
            }
            End();
        }

        public class Parameter
        {
            internal readonly IParameterUpdater Updater;
            public readonly EffectParameter Value;

            internal Parameter(EffectParameter value, IParameterUpdater updater)
            {
                Value = value;
                Updater = updater;
            }
        }
    }
}
