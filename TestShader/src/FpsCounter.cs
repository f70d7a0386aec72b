/*
 * Counts Update calls per wall-clock second and keeps the latest, lowest and highest of those
 * counts; Game1 shows the latest in the window title.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace TestShader
{
    public sealed class FpsCounter : GameComponent
    {
        private static readonly TimeSpan Second = new TimeSpan(0, 0, 1);

        private DateTime frameStart;
        /// <summary>
        /// current starts at 1 so Fps is nonzero before the first second ends, and a min of 0 means
        /// no sample has been taken yet.
        /// </summary>
        private int current = 1, count = 0, min = 0, max = 0;

        /// <summary>
        /// Get the current number of frames pre second.
        /// </summary>
        public int Fps
        {
            get { return current; }
        }

        public int Min
        {
            get { return min; }
        }

        public int Max
        {
            get { return max; }
        }

        public FpsCounter(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {

            frameStart = DateTime.Now;

            base.Initialize();
        }


        public override void Update(GameTime gameTime)
        {

            if (DateTime.Now - frameStart >= FpsCounter.Second)
            {
                frameStart = DateTime.Now;
                current = count;
                count = 0;
                max = System.Math.Max(max, Fps);
                // The first sample replaces the 0 placeholder, and after that min only falls; for
                // example, samples of 60 then 55 leave min at 55.
                min = (min == 0) ? Fps : System.Math.Min(min, Fps);
            }

            count++;

            base.Update(gameTime);
        }

        public override string ToString()
        {
            return string.Format("FPS: {0}", Fps);
        }
    }
}
