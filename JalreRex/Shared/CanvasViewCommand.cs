/*
 * Command enums: one for drawing control (enable, disable, clear, empty), one for canvas animation
 * control.
 */
namespace JalreRex.Shared
{
    public enum DrawingCommand
    {
        Enable, Disable, Clear, Empty
    }

    public enum CanvasViewCommand
    {
        startAnim, stopAnim, setAnim, updateTimespan, empty, restart
    }
}
