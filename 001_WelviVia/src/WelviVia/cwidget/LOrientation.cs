/*
 * Declares orientation, mark location and mouse status enums; in each, the first member is zero.
 */
namespace WelviVia.cwidget
{
    public enum LOrientation
    {
        Horizontal_LR,
        Horizontal_RL,
        Vertical_TB,
        Vertical_BT,
    }

    public enum MarksLocation
    {
        Up,
        Down,
    }

    public enum MouseStatus
    {
        Enter,
        Leave,
        Up,
        Down,
    }
}
