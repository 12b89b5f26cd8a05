/*
 * Shows a paged car map as a modal layer. Enabling it subscribes to UI events, registers a
 * menu-button handler and a focus layer, and pauses the game; disabling undoes each of these and
 * resumes play. Page 0 is a cover, and pages 1–6 form a grid navigated with the UI axes, with a
 * repeat delay so a held stick steps once every 0.3 seconds. The static currentPage is shared by
 * every instance and outlives the destroyed map, so reopening shows the last page. UpdateUI is the
 * one place that switches pages, the page label, the cover icon and the hints.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class CarMap : MonoBehaviour, IFocusHandler
    {
        /// <summary>
        /// Pages 0 to 6 map to page0–page6; UpdateUI activates only the one matching this value.
        /// </summary>
        public static int currentPage = 0;

        public Text pageNumber;
        public GameObject page0;
        public GameObject page1;
        public GameObject page2;
        public GameObject page3;
        public GameObject page4;
        public GameObject page5;
        public GameObject page6;
        public Image coverIcon;

        /// <summary>
        /// Seconds left before a held axis may move again; zero or below means the next push moves
        /// at once.
        /// </summary>
        float horizontalTimer = 0f;
        float verticalTimer = 0f;

        CanvasGroup canvasGroup;

        void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);

            canvasGroup = transform.GetComponent<CanvasGroup>();
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);

            GM.Instance.Pause();
            UpdateUI();
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);

            FocusManager.Instance.UnregisterActiveCanvasGroupLayer(this, gameObject);
            GM.Instance.Play();
        }

        void Update()
        {
            // Horizontal

            float axisH = PlayerController.playerInput.GetAxis(UIKeyCodes.UIHorizontal.GetString());
            // A move needs more than 0.3 of deflection, but the timer resets only below 0.2, so a
            // stick wobbling between the two keeps its delay instead of retriggering.
            if (axisH > 0.3f && horizontalTimer <= 0f)
            {
                MoveHorizontal(MoveDirection.Right);
            }
            else if (axisH < -0.3f && horizontalTimer <= 0f)
            {
                MoveHorizontal(MoveDirection.Left);
            }

            if (Mathf.Abs(axisH) < 0.2f)
                horizontalTimer = 0f;

            if (horizontalTimer > 0f)
                horizontalTimer -= Time.unscaledDeltaTime;

            // Vertical

            float axisV = PlayerController.playerInput.GetAxis(UIKeyCodes.UIVertical.GetString());
            if (axisV > 0.3f && verticalTimer <= 0f)
            {
                MoveVertical(MoveDirection.Up);
            }
            else if (axisV < -0.3f && verticalTimer <= 0f)
            {
                MoveVertical(MoveDirection.Down);
            }

            if (Mathf.Abs(axisV) < 0.2f)
                verticalTimer = 0f;

            if (verticalTimer > 0f)
                verticalTimer -= Time.unscaledDeltaTime;
        }

        void MoveHorizontal(MoveDirection direction)
        {
            // The grid has top row 6, 1, 2 and bottom row 5, 4, 3. Pressing right on 2, 3 or the
            // cover leaves the page unchanged but still restarts the delay and redraws.
            if (direction == MoveDirection.Right)
            {
                if (currentPage == 6)
                    currentPage = 1;
                else if (currentPage == 1)
                    currentPage = 2;
                else if (currentPage == 5)
                    currentPage = 4;
                else if (currentPage == 4)
                    currentPage = 3;
            }
            else if (direction == MoveDirection.Left)
            {
                if (currentPage == 1)
                    currentPage = 6;
                else if (currentPage == 2)
                    currentPage = 1;
                else if (currentPage == 4)
                    currentPage = 5;
                else if (currentPage == 3)
                    currentPage = 4;
            }

            horizontalTimer = 0.3f;
            UpdateUI();
        }

        void MoveVertical(MoveDirection direction)
        {
            // Down moves from the top row to the bottom row in the same column (6→5, 1→4, 2→3),
            // and up reverses this.
            if (direction == MoveDirection.Down)
            {
                if (currentPage == 6)
                    currentPage = 5;
                else if (currentPage == 1)
                    currentPage = 4;
                else if (currentPage == 2)
                    currentPage = 3;
            }
            else if (direction == MoveDirection.Up)
            {
                if (currentPage == 5)
                    currentPage = 6;
                else if (currentPage == 4)
                    currentPage = 1;
                else if (currentPage == 3)
                    currentPage = 2;
            }

            verticalTimer = 0.3f;
            UpdateUI();
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "Hide")
            {
                if (data == "CarMap")
                    CloseMap();
            }
            else if (eventName == "MapPage")
            {
                // TryParse writes straight into the static page, so the value also carries over to
                // later instances.
                if (int.TryParse(data, out currentPage))
                    UpdateUI();
            }
            else if (eventName == "MapOpenClose")
            {
                // Toggles between the cover and page 1; from any inner page it returns to the
                // cover.
                if (currentPage == 0)
                    currentPage = 1;
                else
                    currentPage = 0;

                UpdateUI();
            }
        }

        void UpdateUI()
        {
            // The label is 1-based, so page 3 shows "4"; on the cover it is hidden along with the
            // cover icon.
            pageNumber.text = string.Format("{0}", (currentPage + 1));

            if (currentPage == 0)
            {
                pageNumber.enabled = false;
                coverIcon.enabled = false;
                // The hints are swapped on every redraw so the submit hint reads open on the cover
                // and close on inner pages.
                FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.CarMapOpen,
                                                new Hint("common.hint.map_exit", "UICancel"),
                                                new Hint("common.hint.map_open", "UISubmit"));
            }
            else
            {
                pageNumber.enabled = true;
                coverIcon.enabled = true;
                FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.CarMapClose,
                                                new Hint("common.hint.map_exit", "UICancel"),
                                                new Hint("common.hint.map_close", "UISubmit"));
            }

            page0.SetActive(currentPage == 0);
            page1.SetActive(currentPage == 1);
            page2.SetActive(currentPage == 2);
            page3.SetActive(currentPage == 3);
            page4.SetActive(currentPage == 4);
            page5.SetActive(currentPage == 5);
            page6.SetActive(currentPage == 6);
        }

        void OnMenuButtonDown()
        {
            CloseMap();
        }

        #region IFocusHandler

        /// <summary>
        /// Always reports failure, so the map offers no focus target; its input is read directly in
        /// Update.
        /// </summary>
        public FindFocusResult FindFocus(bool force)
        {
            return FindFocusResult.FAIL;
        }

        #endregion

        void CloseMap()
        {
            FocusManager.Instance.RemoveHints();
            // Destroying the object disables this component first, so OnDisable unsubscribes,
            // unregisters and resumes play.
            Destroy(this.gameObject);
        }

        public void EnableInteraction()
        {
            // Uses the CanvasGroup found in OnEnable, the same one HasCanvasGroup compares
            // against.
            canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            canvasGroup.interactable = false;
        }

        public bool HasButton(Button button)
        {
            // A button belongs to this layer only if the nearest CanvasGroup on it or its parents
            // is the map's own group.
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            return cg != null ? HasCanvasGroup(cg) : false;
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
            return cg != null ? HasCanvasGroup(cg) : false;
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return canvasGroup == cg;
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
