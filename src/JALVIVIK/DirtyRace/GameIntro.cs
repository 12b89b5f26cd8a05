/*
 * Drives an intro screen that shows the player's name, waits for its animator to reach the
 * IntroEnd state, and then reveals a single button and gives it focus. Awake registers the screen
 * with FocusManager as a focus layer, so FocusManager can call back into FindFocus and the
 * interaction toggles below. While enabled, it listens to GM.OnUIEvent and turns the
 * "intropostcard_next" event into a game-level "Next" UI event after clearing focus.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace JALVIVIK.DirtyRace
{
    public class GameIntro : MonoBehaviour, IFocusHandler
    {
        public Text playerName;
        public GameObject button;

        public Canvas canvas;

        public Animator animator;

        private CanvasGroup canvasGroup;

        void Awake()
        {
            // Cached once; the interaction toggles and HasCanvasGroup all read or write this one
            // group.
            canvasGroup = transform.GetComponent<CanvasGroup>();
            FocusManager.Instance.RegisterCanvasGroupLayer(this, gameObject);
        }

        void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        // Use this for initialization
        void Start()
        {
            if (canvas != null)
            {
                canvas.worldCamera = Camera.main;
            }

            playerName.text = GM.Instance.Player.Name.ToUpper();

            // Stays hidden until Update sees the animation reach IntroEnd.
            button.SetActive(false);
        }

        // Update is called once per frame
        private void Update()
        {
            if (animator != null && button != null)
            {
                // Layer 0's full path hash is compared, so the match holds on every frame the
                // state is active, and the reveal, hints and focus request repeat on each of those
                // frames.
                if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.IntroEnd"))
                {
                    button.SetActive(true);
                    FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Horizontal, HintID.Submit);
                    FocusManager.Instance.FindFocus(this);
                }
            }

            // Recovers focus whenever FocusManager reports that nothing is focused.
            if (FocusManager.Instance.GetFocusedItem() == null)
            {
                FocusManager.Instance.FindFocus(this);
            }
        }


        private void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "intropostcard_next")
            {
                // Focus state is cleared before the screen moves on.
                FocusManager.Instance.Cleanup();
                GM.Instance.Event(GameEventType.UI, "Next");
            }
        }

        public FindFocusResult FindFocus(bool force)
        {
            // Always reports success and points focus at the button, whether or not the button has
            // been revealed yet.
            FocusManager.Instance.SetFocus(button);
            return FindFocusResult.SUCCESS;
        }

        public void EnableInteraction()
        {
            canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            canvasGroup.interactable = false;
        }

        public bool HasButton(Button button)
        {
            // GetComponentInParent starts at the button's own object, so the nearest group up the
            // hierarchy decides ownership.
            CanvasGroup cg = button.gameObject.GetComponentInParent<CanvasGroup>();
            return cg != null && HasCanvasGroup(cg);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup cg = obj.GetComponentInParent<CanvasGroup>();
            return cg != null && HasCanvasGroup(cg);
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
