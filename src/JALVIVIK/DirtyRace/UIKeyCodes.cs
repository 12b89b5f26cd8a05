/*
 * Names the UI's input actions; None comes first, so it is the enum's default value 0.
 */
namespace JALVIVIK.DirtyRace
{
    public enum UIKeyCodes
    {
        None,
        UICancel,
        UISubmit,
        UIPagePrev,
        UIPageNext,
        UIPrev,
        UINext,
        UISubmitSecondary,
        UIVertical,
        UIHorizontal,
        UIVerticalSecondary,
        UIHorizontalSecondary,
        UISubmitThird
    }
}
