/*
 * A GUI panel that draws a translucent background quad and then its child controls, and can be
 * dragged with the mouse once unlocked. Mouse down records the press point and starts a drag. Each
 * mouse move shifts both the local and the screen rectangle by the distance moved since the last
 * event. Mouse up, or the pointer leaving the panel, ends the drag. Children are drawn with the
 * panel's screen corner as their parent position, so their own rectangles act as offsets inside
 * the panel.
 */
using System.Collections.Generic;
using Daybreak.Core.Graphics.Gui;
using Daybreak.Core.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Daybreak.Core.Graphics.Gui
{
    public class Panel : Control, IControlContainer
    {
        List<Control> childControls;
        public bool Locked;
        bool dragging;
        Point dragStartPos;

        public Panel(string name, Rectangle pos, Color color)
            : base(name, pos, color)
        {
            // Panels start locked: pressing still sets dragging, but OnMouseMoving ignores
            // movement until Locked is cleared.
            Locked = true;
            childControls = new List<Control>();
        }

        public override void Draw(Point parentPos, RenderAdapter render)
        {
            if (!Visible)
                return;
            UpdateScreenPosition(ref parentPos);
            // ColorAlpha rewrites BackColor in place, using 0.7 while idle or dragging and 0.9
            // while hovered without a drag.
            if (!MouseOver || dragging)
                ColorAlpha(ref BackColor, 0.7f);
            else ColorAlpha(ref BackColor, 0.9f);
            render.RenderGuiQuad(ScreenRectangle, BackColor);
            if (childControls.Count == 0)
                return;
            // Reusing parentPos hands every child the panel's screen corner rather than the
            // panel's own parent position.
            parentPos.X = ScreenRectangle.X;
            parentPos.Y = ScreenRectangle.Y;
            for (int a = 0; a < Controls.Count; a++)
            {
                childControls[a].Draw(parentPos, render);
            }
        }

        protected internal override void OnMouseDown(Point mousePos, MouseButtons button)
        {
            dragStartPos = mousePos;
            dragging = true;
        }

        protected internal override void OnMouseUp(Point mousePos, MouseButtons button)
        {
            dragging = false;
        }

        protected internal override void OnMouseMoving(Point mousePos)
        {
            if (!dragging)
                return;
            if (Locked)
                return;
            // Offsets are measured from the previous event. Press at (100,50) and move to
            // (110,45): the panel shifts by (10,-5), and the next move is measured from (110,45).
            int xOffset = mousePos.X - dragStartPos.X;
            int yOffset = mousePos.Y - dragStartPos.Y;
            LocalRectangle.X += xOffset;
            LocalRectangle.Y += yOffset;
            ScreenRectangle.X += xOffset;
            ScreenRectangle.Y += yOffset;
            dragStartPos = mousePos;
        }

        protected override void OnMouseOverChanged()
        {
            // Losing hover ends the drag, so a move that outruns the panel stops it instead of
            // continuing later.
            if (!MouseOver)
                dragging = false;
        }

        public List<Control> Controls
        {
            get { return childControls; }
        }
    }
}
