/*
 * Shows or hides a shop board mesh depending on whether the game clock falls inside the shop's
 * opening hours. Awake reads those hours once from ShopMode, and Unity runs Awake before OnEnable,
 * so the hours are in place for the first check that OnEnable makes with the current clock. After
 * that, each "Time" game event carries the clock as text and triggers the check again.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class ShopBoardToggle : MonoBehaviour
    {
        public enum BoardType
        {
            Open,
            Closed
        }

        public string                 shopID = "";
        public BoardType              type;
        public ShopMode               shopMode;
        public GameObject             mesh;

        /// <summary>
        /// These stay 0 when shopMode or shopID is missing. The range [0,0) is empty, so the shop
        /// never counts as open: an Open board hides and a Closed board shows.
        /// </summary>
        private float         openingTime;
        private float         closingTime;

        void OnEnable()
        {
            GM.OnGameEvent += ProcessGameEvent;

            // Initial check
            SetBoardVisibility(GM.Instance.Clock);
        }

        void OnDisable()
        {
            GM.OnGameEvent -= ProcessGameEvent;
        }

        private void Awake()
        {
            if (shopMode != null && !string.IsNullOrEmpty(shopID))
            {
                float[] times = shopMode.OpenTimeOfShop(shopID);
                openingTime = times[0];
                closingTime = times[1];
            }
        }

        public void ProcessGameEvent(string eventName, string data)
        {
            // Only event-driven updates pass through these guards. The first check in OnEnable
            // calls SetBoardVisibility directly.
            if (mesh == null || shopMode == null)
                return;

            if (eventName == "Time")
            {
                float time = 0f;
                if (float.TryParse(data, out time))
                {
                    SetBoardVisibility(time);
                }
            }
        }

        private void SetBoardVisibility(float time)
        {
            // The interval is half-open. With hours 8 and 18, a time of 18.0 counts as closed.
            // Hours where opening is later than closing never count as open.
            bool isOpen = time >= openingTime && time < closingTime;

            // For 'Open' type, board is visible when open
            // For 'Closed' type, board is visible when closed
            bool shouldBeVisible = (type == BoardType.Open) ? isOpen : !isOpen;

            if (mesh != null && mesh.activeSelf != shouldBeVisible)
            {
                // The reset event is raised only when visibility actually changes, and it is
                // raised before the mesh is toggled.
                GM.Instance.Event(GameEventType.GAME, "ResetShopBoard", name, 0f);

                mesh.SetActive(shouldBeVisible);

                var rb = gameObject.GetComponent<Rigidbody>();

                if (rb != null)
                {
                    // The body is made kinematic while the board is hidden and dynamic again when
                    // it is shown.
                    rb.isKinematic = !shouldBeVisible;
                }
            }
        }
    }
}
