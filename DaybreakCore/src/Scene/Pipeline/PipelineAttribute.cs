using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Daybreak.Core.Scene.Pipeline
{
    /// <summary>
    /// A value of the pipeline, handed on to the effect parameter it is bound to: Handler.
    /// </summary>
    public abstract class PipelineAttribute
    {
        public EffectParameter Handler;

        /// <summary>
        /// Binds the attribute to a parameter, or unbinds it with null, and writes the value held
        /// into the parameter.
        /// </summary>
        internal void Bind(EffectParameter parameter)
        {
            Handler = parameter;
            if (parameter != null)
                ApplyToParameter(parameter);
        }

        protected abstract void ApplyToParameter(EffectParameter param);
    }

    /// <summary>
    /// Like the texture attributes, a new value goes on to the handler and an equal one is skipped.
    /// </summary>
    public abstract class ValueAttribute<T> : PipelineAttribute where T : struct, IEquatable<T>
    {
        private T value;
        public T Value
        {
            get { return value; }
            set
            {
                if (this.value.Equals(value))
                    return;
                this.value = value;
                if (Handler != null)
                    ApplyToParameter(Handler);
            }
        }
    }

    public class MatrixAttribute : ValueAttribute<Matrix>
    {
        protected override void ApplyToParameter(EffectParameter param) { param.SetValue(Value); }
    }

    public class Vector3Attribute : ValueAttribute<Vector3>
    {
        protected override void ApplyToParameter(EffectParameter param) { param.SetValue(Value); }
    }

    public class Vector4Attribute : ValueAttribute<Vector4>
    {
        protected override void ApplyToParameter(EffectParameter param) { param.SetValue(Value); }
    }

    public class ViewProjectionMatrix : MatrixAttribute { }
    public class ProjectionMatrix : MatrixAttribute { }
    public class ViewMatrix : MatrixAttribute { }
    public class LightPositionVector3 : Vector3Attribute { }
    public class LightDirectionVector3 : Vector3Attribute { }
    public class AmbientLightColorVector4 : Vector4Attribute { }
}
