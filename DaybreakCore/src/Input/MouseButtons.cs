/*
 * The buttons the GUI manager checks; StateOf maps each to MouseState.
 */
namespace Daybreak.Core.Input
{
    public enum MouseButtons
    {
        Left,
        Right,
        Middle
    }
}
