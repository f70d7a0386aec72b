// Stand-in for XNA's effects (Microsoft.Xna.Framework.Graphics): no shader code is compiled, so
// every parameter and technique name exists; parameters keep the values set on them, and an
// effect made with a pool keeps its parameters in the pool, shared with the pool's other effects.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class EffectPool
    {
        internal readonly Dictionary<string, EffectParameter> Parameters = new Dictionary<string, EffectParameter>();
    }

    public class Effect : GraphicsResource
    {
        StateBlock savedState;

        public Effect(GraphicsDevice graphicsDevice, byte[] effectCode, CompilerOptions options, EffectPool pool)
            : base(graphicsDevice)
        {
            Parameters = new EffectParameterCollection(pool == null ? new Dictionary<string, EffectParameter>() : pool.Parameters);
            Techniques = new EffectTechniqueCollection();
            CurrentTechnique = Techniques["Default"];
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin()
        {
            Begin(SaveStateMode.None);
        }

        /// <summary>
        /// SaveState restores the device's render states at End.
        /// </summary>
        public void Begin(SaveStateMode saveStateMode)
        {
            savedState = null;
            if (saveStateMode == SaveStateMode.SaveState)
            {
                savedState = new StateBlock(GraphicsDevice);
                savedState.Capture();
            }
        }

        public void End()
        {
            if (savedState != null)
                savedState.Apply();
        }
    }

    public class EffectParameterCollection
    {
        readonly Dictionary<string, EffectParameter> parameters;

        internal EffectParameterCollection(Dictionary<string, EffectParameter> parameters)
        {
            this.parameters = parameters;
        }

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                // Unlike XNA, which gives null for a name the effect lacks, this adds and returns
                // a fresh parameter, so a misspelt name is never caught.
                if (!parameters.TryGetValue(name, out parameter))
                    parameters.Add(name, parameter = new EffectParameter());
                return parameter;
            }
        }
    }

    public class EffectParameter
    {
        object value;

        internal EffectParameter() { }

        public void SetValue(float value) { this.value = value; }
        public void SetValue(Matrix value) { this.value = value; }
        public void SetValue(Vector3 value) { this.value = value; }
        public void SetValue(Vector4 value) { this.value = value; }
        public void SetValue(Texture value) { this.value = value; }

        /// <summary>
        /// The struct getters unbox the stored object, so they throw on a value never set or set as
        /// another type, while XNA reads the parameter's data from the compiled effect.
        /// </summary>
        public float GetValueSingle() { return (float)value; }
        public Matrix GetValueMatrix() { return (Matrix)value; }
        public Vector4 GetValueVector4() { return (Vector4)value; }
        public Texture2D GetValueTexture2D() { return (Texture2D)value; }
        public TextureCube GetValueTextureCube() { return (TextureCube)value; }
    }

    public class EffectTechniqueCollection
    {
        readonly Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();

        public EffectTechnique this[string name]
        {
            get
            {
                EffectTechnique technique;
                if (!techniques.TryGetValue(name, out technique))
                    techniques.Add(name, technique = new EffectTechnique(name));
                return technique;
            }
        }
    }

    /// <summary>
    /// Every technique has one pass.
    /// </summary>
    public class EffectTechnique
    {
        internal EffectTechnique(string name)
        {
            Name = name;
            Passes = new EffectPassCollection(new EffectPass());
        }

        public string Name { get; private set; }
        public EffectPassCollection Passes { get; private set; }
    }

    public class EffectPassCollection : IEnumerable<EffectPass>
    {
        readonly EffectPass[] passes;

        internal EffectPassCollection(params EffectPass[] passes) { this.passes = passes; }

        public int Count { get { return passes.Length; } }
        public EffectPass this[int index] { get { return passes[index]; } }
        public IEnumerator<EffectPass> GetEnumerator() { return ((IEnumerable<EffectPass>)passes).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return passes.GetEnumerator(); }
    }

    public class EffectPass
    {
        /// <summary>
        /// Both are empty, while XNA's EffectPass.Begin sets the pass's shaders and render states
        /// on the device.
        /// </summary>
        public void Begin() { }
        public void End() { }
    }
}
