using System.Collections.Generic;
using Daybreak.Core.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Daybreak.Core.Graphics.Gui
{
    public interface IControlContainer
    {
        List<Control> Controls { get; }
    }

    /// <summary>
    /// A coloured rectangle of the GUI, placed relative to its parent, that the GUI manager draws
    /// and tells of the mouse.
    /// </summary>
    public class Control
    {
        public readonly string Name;
        public Color BackColor;
        public Rectangle LocalRectangle;
        public Rectangle ScreenRectangle;
        public bool Visible = true;
        bool mouseOver;

        public Control(string name, Rectangle pos, Color color)
        {
            Name = name;
            LocalRectangle = pos;
            ScreenRectangle = pos;
            BackColor = color;
        }

        /// <summary>
        /// Whether the pointer is over the control; a change calls OnMouseOverChanged.
        /// </summary>
        public bool MouseOver
        {
            get { return mouseOver; }
            internal set
            {
                if (mouseOver == value)
                    return;
                mouseOver = value;
                OnMouseOverChanged();
            }
        }

        /// <summary>
        /// The screen rectangle is the local one moved by the parent's screen position.
        /// </summary>
        protected void UpdateScreenPosition(ref Point parentPos)
        {
            ScreenRectangle = new Rectangle(parentPos.X + LocalRectangle.X, parentPos.Y + LocalRectangle.Y, LocalRectangle.Width, LocalRectangle.Height);
        }

        protected static void ColorAlpha(ref Color color, float alpha)
        {
            color.A = (byte)(alpha * 255);
        }

        public virtual void Draw(Point parentPos, RenderAdapter render)
        {
            if (!Visible)
                return;
            UpdateScreenPosition(ref parentPos);
            render.RenderGuiQuad(ScreenRectangle, BackColor);
        }

        protected internal virtual void OnMouseDown(Point mousePos, MouseButtons button)
        {
        }

        protected internal virtual void OnMouseUp(Point mousePos, MouseButtons button)
        {
        }

        protected internal virtual void OnMouseMoving(Point mousePos)
        {
        }

        protected virtual void OnMouseOverChanged()
        {
        }
    }
}
