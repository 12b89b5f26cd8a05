/*
 * Switches a notepad between three panels (a checklist, a problems list and an item list) in
 * response to game-wide events. While enabled it listens to GM's UI and car events. A UI event
 * named "Notepad" picks a panel by its data string, and a car event named "Check" opens the
 * problems panel. Each show method hides all three first, so exactly one panel is active after any
 * show call.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class Notepad : MonoBehaviour
    {
        public GameObject checkingList;

        public GameObject problemsList;

        public GameObject itemList;

        private void Awake()
        {
        }

        void OnEnable()
        {
            // Subscribing here and removing the same handlers in OnDisable keeps the static GM
            // events from calling into a notepad that is inactive or destroyed.
            GM.OnUIEvent += ProcessEvent;
            GM.OnCarEvent += ProcessCarEvent;
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessEvent;
            GM.OnCarEvent -= ProcessCarEvent;
        }

        // The checklist's Check: the mechanic has looked the car over, and the notepad shows the fix list of what he found.
        private void ProcessCarEvent(string eventName, string data)
        {
            if (eventName == "Check")
            {
                ShowProblemsList();
            }
        }

        void Start()
        {

        }

        private void ProcessEvent(string eventName, string data)
        {
            if (eventName == "Notepad")
            {
                // Any other data string matches no case and leaves the current panel as it is.
                switch (data)
                {
                    case "Checklist":
                        ShowCheckingList();
                        break;
                    case "Problems":
                        ShowProblemsList();
                        break;
                    case "Item":
                        ShowItemList();
                        break;
                }
            }
        }

        private void HideAll()
        {
            // Every show method calls this first, so the panel that was open before is switched
            // off.
            checkingList.SetActive(false);
            problemsList.SetActive(false);
            itemList.SetActive(false);
        }

        private void ShowCheckingList()
        {
            HideAll();

            checkingList.SetActive(true);
        }

        private void ShowProblemsList()
        {
            HideAll();

            problemsList.SetActive(true);
        }

        private void ShowItemList()
        {
            HideAll();

            itemList.SetActive(true);
        }
    }
}
