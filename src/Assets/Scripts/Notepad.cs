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
            GM.OnUIEvent += ProcessEvent;
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessEvent;
        }

        void Start()
        {

        }

        private void ProcessEvent(string eventName, string data)
        {
            if (eventName == "Notepad")
            {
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
            checkingList.SetActive(false);
            problemsList.SetActive(false);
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
