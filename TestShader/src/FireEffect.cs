/*
 * Draws a model with a fire shader whose inputs arrive by name. The constructor registers
 * consumers whose delegates copy each incoming value into a private field. Init loads the effect,
 * sets its textures and technique from those fields, and puts the effect on every mesh part.
 * Update then copies the time and matrix fields into effect parameters each frame. Consumers must
 * be synchronized before Init, and Init must run before Update.
 */
using System;
using Framework;
using ShaderMaterial;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace TestShader
{
    public class FireEffect : ShaderBase
    {
        public FireEffect() 
        {
            Effect_Name = "Fire_OVV";
            Create_Consumer();
        }
        public void Create_Consumer()
        {
            // The keys match the provider names that Game1 registers. Time, matrix and technique
            // are dynamic consumers, which Game1 synchronizes again on every Update, while the
            // textures and the model are static.
            Add_Dinamic_Consumer("time", new DataConsumer<float>(new DataWriter<float>((float value)=> { this.time = value; })));

            Add_Static_Consumer("fire_base_Tex", new DataConsumer<Texture>(new DataWriter<Texture>((Texture value) => { this.fire_base_Tex = value; })));
            Add_Static_Consumer("fire_distortion_Tex", new DataConsumer<Texture>(new DataWriter<Texture>((Texture value) => { this.fire_distortion_Tex = value; })));
            Add_Static_Consumer("fire_opacity_Tex", new DataConsumer<Texture>(new DataWriter<Texture>((Texture value) => { this.fire_opacity_Tex = value; })));
            Add_Static_Consumer("model", new DataConsumer<Model>(new DataWriter<Model>((Model value) => { this.model = value; })));
            Add_Dinamic_Consumer("worldViewProj", new DataConsumer<Matrix>(new DataWriter<Matrix>((Matrix value) => { this.worldViewProj = value; })));
            Add_Dinamic_Consumer("Effect_Technique", new DataConsumer<String>(new DataWriter<String>((String value) => { this.Effect_Technique = value; })));

        }

        override public void Draw()
        {
            if (Active)
            {
                foreach (ModelMesh mesh in model.Meshes)
                {
                    mesh.Draw();
                }
            }
        }
        override public void Init()
        {
            if (Effect_Name != "")
            {
                effectInstance = content.Load<Effect>(Effect_Name);
                effectInstance.Parameters["fire_base_Tex"].SetValue(fire_base_Tex);
                effectInstance.Parameters["fire_distortion_Tex"].SetValue(fire_distortion_Tex);
                effectInstance.Parameters["fire_opacity_Tex"].SetValue(fire_opacity_Tex);
                // The technique name comes from a dynamic consumer but is read only here, so a
                // later change to it does not switch the technique.
                effectInstance.CurrentTechnique = effectInstance.Techniques[Effect_Technique];
            }

            if (model != null)
            {
                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        // All parts share one effect instance, so the parameters set in Update
                        // reach every mesh.
                        part.Effect = effectInstance;
                    }
                }
            }
        }
        override public void Update()
        {

            // Обновляем значения
            effectInstance.Parameters["WorldViewProj"].SetValue(worldViewProj);
            effectInstance.Parameters["time_0_X"].SetValue(time);
        }
        private float time = 0;

        /// <summary>
        /// Stays empty until the Effect_Technique consumer writes it.
        /// </summary>
        private string Effect_Technique = "";
        private Texture fire_base_Tex = null;
        private Texture fire_distortion_Tex = null;
        private Texture fire_opacity_Tex = null;
        private Matrix worldViewProj;
        private Model model = null;


    }
}
