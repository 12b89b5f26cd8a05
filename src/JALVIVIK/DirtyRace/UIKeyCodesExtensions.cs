/*
 * Converts UIKeyCodes values to strings through a single extension method.
 */
namespace JALVIVIK.DirtyRace
{
    public static class UIKeyCodesExtensions
    {
        /// <summary>
        /// Each listed member returns a literal equal to its own name, so the result matches
        /// Enum.ToString for those members without calling it. Any other value falls through to
        /// ToString, which gives the member name when the value is a defined member.
        /// </summary>
        public static string GetString(this UIKeyCodes myEnum)
        {
            switch(myEnum)
            {
                case UIKeyCodes.None:
                    return "None";
                case UIKeyCodes.UICancel:
                    return "UICancel";
                case UIKeyCodes.UISubmit:
                    return "UISubmit";
                case UIKeyCodes.UIPagePrev:
                    return "UIPagePrev";
                case UIKeyCodes.UIPageNext:
                    return "UIPageNext";
                case UIKeyCodes.UIPrev:
                    return "UIPrev";
                case UIKeyCodes.UINext:
                    return "UINext";
                case UIKeyCodes.UISubmitSecondary:
                    return "UISubmitSecondary";
                case UIKeyCodes.UIVertical:
                    return "UIVertical";
                case UIKeyCodes.UIHorizontal:
                    return "UIHorizontal";
                case UIKeyCodes.UIVerticalSecondary:
                    return "UIVerticalSecondary";
                case UIKeyCodes.UIHorizontalSecondary:
                    return "UIHorizontalSecondary";
                case UIKeyCodes.UISubmitThird:
                    return "UISubmitThird";
                default:
                    return myEnum.ToString();
            }


        }

    }
}
