/*
 * Each frame, RenderGui first polls the mouse and then draws the top-level controls, so hit tests
 * use the ScreenRectangle that each control's previous Draw set. On the first frame those still
 * equal the local rectangles from the Control constructor. ProcessMouse keeps the last MouseState
 * between calls and finds presses and releases by comparing the two states. Controls are drawn in
 * list order, so a later control paints over an earlier one.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Daybreak.Core.Input;

namespace Daybreak.Core.Graphics.Gui
{
    /// <summary>
    /// Holds the top-level controls; each frame it tells them of the mouse, then draws them over
    /// everything else.
    /// </summary>
    public class Manager : IControlContainer
    {
        /// <summary>
        /// The order in which each control under the pointer is told of button changes; StateOf
        /// maps each entry to its MouseState field.
        /// </summary>
        static readonly MouseButtons[] Buttons = { MouseButtons.Left, MouseButtons.Right, MouseButtons.Middle };

        readonly List<Control> controls = new List<Control>();
        MouseState lastMouse;

        public Manager(RenderHost host)
        {
        }

        public List<Control> Controls
        {
            get { return controls; }
        }

        public void RenderGui(RenderAdapter renderer, GameTime gameTime)
        {
            ProcessMouse(Mouse.GetState());
            // Top-level controls have the origin as parent position, so their screen rectangle
            // equals their local one.
            Point screen = new Point();
            for (int i = 0; i < controls.Count; i++)
                controls[i].Draw(screen, renderer);
        }

        /// <summary>
        /// The control under the pointer gets the presses and releases since the last frame, and
        /// the move when the pointer moved.
        /// </summary>
        internal void ProcessMouse(MouseState mouse)
        {
            Point pos = new Point(mouse.X, mouse.Y);
            // On the first call lastMouse is the default state, so any pointer away from (0,0)
            // counts as a move.
            bool moved = mouse.X != lastMouse.X || mouse.Y != lastMouse.Y;
            for (int i = 0; i < controls.Count; i++)
            {
                Control control = controls[i];
                // A hidden control loses MouseOver, which fires OnMouseOverChanged if it was set.
                // The loop does not stop at the first hit, so every overlapping control under the
                // pointer gets the events.
                control.MouseOver = control.Visible && control.ScreenRectangle.Contains(pos);
                if (!control.MouseOver)
                    continue;
                foreach (MouseButtons button in Buttons)
                {
                    ButtonState now = StateOf(mouse, button), before = StateOf(lastMouse, button);
                    // Only changes count: a button held down over two frames gives no second
                    // OnMouseDown.
                    if (now == ButtonState.Pressed && before == ButtonState.Released)
                        control.OnMouseDown(pos, button);
                    else if (now == ButtonState.Released && before == ButtonState.Pressed)
                        control.OnMouseUp(pos, button);
                }
                if (moved)
                    control.OnMouseMoving(pos);
            }
            // The state is stored after the loop, so every control compares against the same
            // previous frame.
            lastMouse = mouse;
        }

        static ButtonState StateOf(MouseState mouse, MouseButtons button)
        {
            if (button == MouseButtons.Left)
                return mouse.LeftButton;
            // Any value that is not Left or Right reads the middle button.
            return button == MouseButtons.Right ? mouse.RightButton : mouse.MiddleButton;
        }
    }
}
