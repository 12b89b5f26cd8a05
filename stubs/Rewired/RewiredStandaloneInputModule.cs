// Stand-in for Rewired's UI input module: holds whether the mouse may drive the UI, and each frame hands the
// player's UI actions (UISubmit, UIHorizontal, UIVertical) to the selected object of the current event system.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : UnityEngine.MonoBehaviour
    {
        public bool allowMouseInput { get; set; } = true;
        public bool allowMouseInputIfTouchSupported { get; set; } = true;

        void Update()
        {
            EventSystem system = EventSystem.current;
            UnityEngine.GameObject selected = system != null ? system.currentSelectedGameObject : null;
            if (selected == null) return;
            Player player = ReInput.players.GetPlayer(0);
            float x = player.GetAxis("UIHorizontal"), y = player.GetAxis("UIVertical");
            if (x != 0f || y != 0f)
            {
                var move = new AxisEventData(system);
                move.moveDir = UnityEngine.Mathf.Abs(x) >= UnityEngine.Mathf.Abs(y) ? (x > 0f ? MoveDirection.Right : MoveDirection.Left) : (y > 0f ? MoveDirection.Up : MoveDirection.Down);
                Selectable selectable = selected.GetComponent<Selectable>();
                if (selectable != null) selectable.OnMove(move);
            }
            else if (player.GetButtonDown("UISubmit"))
                ExecuteEvents.Execute(selected, new BaseEventData(system), ExecuteEvents.submitHandler);
        }
    }
}
