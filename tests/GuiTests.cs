/*
 * Tests GUI controls drawn through a RenderHost: child placement, hover opacity and dragging. Each
 * test gets a fresh host and a gray panel at (10, 20) sized 100 by 80, then feeds mouse states to
 * the host's GUI manager one at a time, as a game loop would each frame.
 */
using Daybreak.Core.Graphics;
using Daybreak.Core.Graphics.Gui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    public class GuiTests
    {
        readonly RenderHost host = Devices.Host();
        readonly Panel panel = new Panel("panel", new Rectangle(10, 20, 100, 80), Color.Gray);

        Manager Gui { get { return host.OutputMerger.GuiManager; } }

        /// <summary>
        /// Only the position and left button vary; the wheel and other buttons stay at rest.
        /// </summary>
        static MouseState Mouse(int x, int y, bool pressed)
        {
            ButtonState left = pressed ? ButtonState.Pressed : ButtonState.Released;
            return new MouseState(x, y, 0, left, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        [Fact]
        public void PanelsDrawAtTheirParentsPositionWithTheirChildrenInside()
        {
            Control child = new Control("child", new Rectangle(5, 6, 10, 10), Color.White);
            panel.Controls.Add(child);
            Panel hidden = new Panel("hidden", new Rectangle(0, 0, 5, 5), Color.Gray);
            hidden.Visible = false;
            hidden.Controls.Add(new Control("hidden child", new Rectangle(1, 1, 1, 1), Color.White));
            Gui.Controls.Add(panel);
            Gui.Controls.Add(hidden);

            host.LoadGraphicsContent(true);
            host.Draw(Devices.Frame(0.02));

            Assert.Equal(new Rectangle(10, 20, 100, 80), panel.ScreenRectangle);
            // The child's local offset (5, 6) adds to the panel's (10, 20), giving (15, 26).
            Assert.Equal(new Rectangle(15, 26, 10, 10), child.ScreenRectangle);
            // Two entries are expected although the invisible panel and its child are in the
            // manager too.
            Assert.Equal(2, host.Device.Drawn.Count);
        }

        [Fact]
        public void PanelIsMoreOpaqueWhileThePointerIsOverItAndNotDragging()
        {
            Gui.Controls.Add(panel);
            int[] alphas = new int[4];
            MouseState[] moves = { Mouse(50, 50, false), Mouse(50, 50, true), Mouse(50, 50, false), Mouse(500, 500, false) };
            for (int i = 0; i < moves.Length; i++)
            {
                Gui.ProcessMouse(moves[i]);
                // BackColor is read after Draw, so the alpha is expected to change while drawing:
                // hovering without the button gives 229, while holding it or leaving the panel
                // gives 178.
                panel.Draw(new Point(), host.Renderer);
                alphas[i] = panel.BackColor.A;
            }
            Assert.Equal(new[] { 229, 178, 229, 178 }, alphas);
        }

        [Fact]
        public void UnlockedPanelFollowsThePointerWhileHeldUntilItLeaves()
        {
            Gui.Controls.Add(panel);
            Gui.ProcessMouse(Mouse(30, 30, true));
            Gui.ProcessMouse(Mouse(35, 38, true));
            Gui.ProcessMouse(Mouse(35, 38, false));
            // Panels start locked, so pressing inside and moving leaves this one at (10, 20).
            Assert.Equal(new Point(10, 20), new Point(panel.LocalRectangle.X, panel.LocalRectangle.Y));

            panel.Locked = false;
            Gui.ProcessMouse(Mouse(40, 40, true));
            Gui.ProcessMouse(Mouse(42, 43, true));
            // Unlocked, a press at (40, 40) and a move to (42, 43) shift the panel by (2, 3) to
            // (12, 23).
            Assert.Equal(new Rectangle(12, 23, 100, 80), panel.LocalRectangle);
            Assert.Equal(new Rectangle(12, 23, 100, 80), panel.ScreenRectangle);

            Gui.ProcessMouse(Mouse(42, 43, false));
            Gui.ProcessMouse(Mouse(60, 60, false));
            // After release, moving the pointer no longer moves the panel.
            Assert.Equal(12, panel.LocalRectangle.X);

            Gui.ProcessMouse(Mouse(60, 60, true));
            Gui.ProcessMouse(Mouse(300, 300, true));
            Gui.ProcessMouse(Mouse(70, 70, true));
            // Dragging out to (300, 300) ends the drag once the pointer leaves the panel, so
            // returning inside to (70, 70) with the button still held moves nothing.
            Assert.Equal(new Rectangle(12, 23, 100, 80), panel.LocalRectangle);
        }
    }
}
