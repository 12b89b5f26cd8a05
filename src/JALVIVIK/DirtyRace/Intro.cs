/*
 * Intro screen that registers itself as a focus layer in Awake. While enabled, it listens for the
 * UI event "intro_next", on which it clears FocusManager state and raises a UI "Next" event
 * through GM. Its focus-handler methods toggle its CanvasGroup's interactability and treat an
 * object as its own when the nearest CanvasGroup on or above it is this one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class Intro : MonoBehaviour, IFocusHandler
    {
        CanvasGroup canvasGroup;
        void Awake()
        {
            canvasGroup = this.transform.GetComponent<CanvasGroup>();
            // Registered once in Awake rather than on each enable, and this class never
            // unregisters it.
            FocusManager.Instance.RegisterCanvasGroupLayer(this, this.gameObject);
        }

        void OnEnable()
        {
            GM.OnUIEvent += new GM.GameEvent(ProcessUIEvent);
        }

        void OnDisable()
        {
            // A freshly built delegate still removes the one added in OnEnable, because delegate
            // equality compares target and method.
            GM.OnUIEvent -= new GM.GameEvent(ProcessUIEvent);
        }

        void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "intro_next")
            {
                FocusManager.Instance.Cleanup();
                GM.Instance.Event(GameEventType.UI, "Next");
            }
        }

        public FindFocusResult FindFocus(bool force)
        {
            return FindFocusResult.UNIMPLEMENTED;
        }

        public void EnableInteraction()
        {
            this.canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            this.canvasGroup.interactable = false;
        }

        public bool HasButton(Button button)
        {
            CanvasGroup foundCG = button.gameObject.GetComponentInParent<CanvasGroup>();
            if (foundCG != null)
            {
                return HasCanvasGroup(foundCG);
            }
            return false;
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup foundCG = obj.GetComponentInParent<CanvasGroup>();
            if (foundCG != null)
            {
                return HasCanvasGroup(foundCG);
            }
            return false;
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return (this.canvasGroup == cg);
        }

        public Transform GetTransform()
        {
            return transform;
        }
    }
}
