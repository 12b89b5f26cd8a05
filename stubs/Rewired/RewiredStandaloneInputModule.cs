// Stand-in for Rewired's UI input module: holds whether the mouse may drive the UI.
namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : UnityEngine.MonoBehaviour
    {
        public bool allowMouseInput { get; set; } = true;
        public bool allowMouseInputIfTouchSupported { get; set; } = true;
    }
}
