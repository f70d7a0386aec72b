using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ShaderMaterial;
using Framework;

namespace TestShader
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    /// 
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        ContentManager content;
        FpsCounter fps;
        string Effect_Technique = "TransformTexture";
        public Model _model;

        float time = 0;
        /// <summary>
        /// Constructing FireEffect registers its consumers before any provider is added below.
        /// </summary>
        ShaderBase effect = new FireEffect();
        Texture fire_base_Tex;
        Texture fire_distortion_Tex;
        Texture fire_opacity_Tex;

        /// <summary>
        /// Матрица миря, отражает координаты объекта на сцене.
        /// </summary>
        Matrix worldViewProj;

        public Game1()
        {
            
            graphics = new GraphicsDeviceManager(this);
            content = new ContentManager(Services);            
            fps = new FpsCounter(this);
            Components.Add(fps);
            // Update and Draw run as fast as possible. Time grows a fixed step per Update, so
            // animation speed scales with frame rate.
            this.IsFixedTimeStep = false;
        }
        protected override void Initialize()
        {

            base.Initialize();
        }

        protected override void LoadGraphicsContent(bool loadAllContent)
        {
            // All of this content survives a device reset, so only a full load runs.
            if (!loadAllContent) return;
            _model = content.Load<Model>("PLOSCOST");

            // Each reader returns the field through a closure, so a synchronize picks up the
            // current value, not the value at registration.
            effect.Add_Static_Provider("model", new DataProvider<Model>(new DataReader<Model>(() =>
                {
                    return _model;
                })));

            effect.Add_Dynamic_Provider("time", new DataProvider<float>(new DataReader<float>(() =>{ return time; })));



            effect.Add_Dynamic_Provider("Effect_Technique", new DataProvider<string>(new DataReader<string>(() => { return Effect_Technique; })));

            effect.Add_Dynamic_Provider("worldViewProj", new DataProvider<Matrix>(new DataReader<Matrix>(() => { return worldViewProj; })));
            
            // Textures are loaded and their providers added here, before Connect.
            CreateTexture();



            // Connect runs after every provider is added. Content must be set and both
            // synchronizes done before Init, because Init loads through content and reads the
            // synchronized fields.
            effect.Connect();
            effect.Content = content;
            effect.Static_Cosumer_Synchronize();
            effect.Dynamic_Cosumer_Synchronize();
            effect.Init();            

        }


        private void CreateTexture()
        {
            // These load relative to the working directory, outside the content pipeline, so
            // content.Unload does not release them.
            fire_base_Tex = Texture.FromFile(graphics.GraphicsDevice, "FireBase.tga");
            fire_distortion_Tex = Texture.FromFile(graphics.GraphicsDevice, "FireDistortion.tga");
            fire_opacity_Tex = Texture.FromFile(graphics.GraphicsDevice, "FireOpacity.tga");

            effect.Add_Static_Provider("fire_base_Tex", new DataProvider<Texture>(new DataReader<Texture>(() => { return fire_base_Tex; })));
            effect.Add_Static_Provider("fire_distortion_Tex", new DataProvider<Texture>(new DataReader<Texture>(() => { return fire_distortion_Tex; })));
            effect.Add_Static_Provider("fire_opacity_Tex", new DataProvider<Texture>(new DataReader<Texture>(() => { return fire_opacity_Tex; })));


        }

        protected override void UnloadGraphicsContent(bool unloadAllContent)
        {
            // Only a full unload releases the model and effect loaded through this content
            // manager, and the textures loaded from file.
            if (unloadAllContent)
            {
                content.Unload();
                fire_base_Tex.Dispose();
                fire_distortion_Tex.Dispose();
                fire_opacity_Tex.Dispose();
            }
        }

        /// <summary>
        /// Вычисления для моделируемого пространства. 
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed) this.Exit();
            // Для смещения текстуры по Х
            time += 0.013f;
            // Матрица поворота по X
            Matrix rotate_X = Matrix.CreateRotationX(0f);
            // Матрица поворота по Y
            Matrix rotate_Y = Matrix.CreateRotationY(0f);
            // Матрица поворота по Z
            Matrix rotate_Z = Matrix.CreateRotationZ(0f);
            
            // Задаем матрицу сцены - камера смотрит в точку 0 0 0 (Vector3.Zero или new Vector3(0, 0, 0))
            // задаем вектор вытянутой руки.
            Matrix lookAt = Matrix.CreateLookAt(
                new Vector3(0, 2, 200),		// Создаем вектор, с "камеры" и немного выше
                new Vector3(0, 0, 0),		// "Цель" (точка просмотра)
                new Vector3(0, 1, 0));		// Задаем ориентацию вектора

            // Для корректного отображния объектов, высчитывается растояние от камеры.
            // В связи с разрешением окна. Мы положение объекта корректируем по отношению
            // к разрешению экрана.
            float proportion = (float)graphics.GraphicsDevice.Viewport.Width / graphics.GraphicsDevice.Viewport.Height;
            // Установка матрицы перспективы, которая определяет как трехмерные координаты отображаются
            // на двухмерную плоскость экрана.
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, proportion, 1.0f, 1000.0f);

            // All angles are 0, so world is the identity and worldViewProj equals lookAt *
            // projection.
            Matrix world = rotate_X * rotate_Y * rotate_Z;

            // Высчитываем матрицу преоброзования
            worldViewProj = world * lookAt * projection;

            // Must run after worldViewProj and time change and before Update, or the effect gets
            // last frame's values.
            effect.Dynamic_Cosumer_Synchronize();
            effect.Update();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.CornflowerBlue);



            effect.Draw();
            
            // Shows the count for the last completed second, not this frame.
            Window.Title = fps.ToString();
            base.Draw(gameTime);
        }
    }
}
