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
    public class MatrixAttribute : PipelineAttribute
    {
        private Matrix matrix;
        public Matrix Value
        {
            get { return matrix; }
            set
            {
                if (matrix == value)
                    return;
                matrix = value;
                if (Handler != null)
                    Handler.SetValue(matrix);
            }
        }

        protected override void ApplyToParameter(EffectParameter param)
        {
            param.SetValue(matrix);
        }
    }

    public class Vector3Attribute : PipelineAttribute
    {
        private Vector3 vector;
        public Vector3 Value
        {
            get { return vector; }
            set
            {
                if (vector == value)
                    return;
                vector = value;
                if (Handler != null)
                    Handler.SetValue(vector);
            }
        }

        protected override void ApplyToParameter(EffectParameter param)
        {
            param.SetValue(vector);
        }
    }

    public class Vector4Attribute : PipelineAttribute
    {
        private Vector4 vector;
        public Vector4 Value
        {
            get { return vector; }
            set
            {
                if (vector == value)
                    return;
                vector = value;
                if (Handler != null)
                    Handler.SetValue(vector);
            }
        }

        protected override void ApplyToParameter(EffectParameter param)
        {
            param.SetValue(vector);
        }
    }

    public class ViewProjectionMatrix : MatrixAttribute { }
    public class ProjectionMatrix : MatrixAttribute { }
    public class ViewMatrix : MatrixAttribute { }
    public class LightPositionVector3 : Vector3Attribute { }
    public class LightDirectionVector3 : Vector3Attribute { }
    public class AmbientLightColorVector4 : Vector4Attribute { }
}
