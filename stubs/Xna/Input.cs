// Stand-in for XNA's input (Microsoft.Xna.Framework.Input): there is no gamepad here, so the game
// window's Escape key stands for Back; the mouse is the pointer over the game window.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }

    public struct GamePadButtons
    {
        public ButtonState Back;
    }

    public struct GamePadState
    {
        public GamePadButtons Buttons;
    }

    public static class GamePad
    {
        internal static readonly HashSet<Keys> KeysDown = new HashSet<Keys>();

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            GamePadState state = new GamePadState();
            state.Buttons.Back = KeysDown.Contains(Keys.Escape) ? ButtonState.Pressed : ButtonState.Released;
            return state;
        }
    }

    public struct MouseState
    {
        /// <summary>
        /// The scroll wheel and the X buttons are dropped here, while XNA's MouseState keeps them
        /// as ScrollWheelValue, XButton1 and XButton2.
        /// </summary>
        public MouseState(int x, int y, int scrollWheel, ButtonState leftButton, ButtonState middleButton, ButtonState rightButton,
            ButtonState xButton1, ButtonState xButton2)
            : this()
        {
            X = x;
            Y = y;
            LeftButton = leftButton;
            MiddleButton = middleButton;
            RightButton = rightButton;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
        public ButtonState LeftButton { get; private set; }
        public ButtonState MiddleButton { get; private set; }
        public ButtonState RightButton { get; private set; }
    }

    public static class Mouse
    {
        public static IntPtr WindowHandle { get; set; }

        /// <summary>
        /// The pointer in the window's client coordinates, and the buttons held down.
        /// </summary>
        public static MouseState GetState()
        {
            Control window = Control.FromHandle(WindowHandle);
            System.Drawing.Point p = window != null ? window.PointToClient(Control.MousePosition) : Control.MousePosition;
            MouseButtons buttons = Control.MouseButtons;
            return new MouseState(p.X, p.Y, 0, Held(buttons, MouseButtons.Left), Held(buttons, MouseButtons.Middle),
                Held(buttons, MouseButtons.Right), ButtonState.Released, ButtonState.Released);
        }

        static ButtonState Held(MouseButtons buttons, MouseButtons button)
        {
            return (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
