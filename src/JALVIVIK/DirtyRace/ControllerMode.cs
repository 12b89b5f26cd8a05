/*
 * The controller's mode: one of two values, Drive or UI.
 */
namespace JALVIVIK.DirtyRace
{
    public enum ControllerMode
    {
        Drive,
        UI
    }
}
