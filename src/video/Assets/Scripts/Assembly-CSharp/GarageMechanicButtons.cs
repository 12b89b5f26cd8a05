using System;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class GarageMechanicButtons : MonoBehaviour, IFocusHandler
    {
        private void Awake()
        {
        }

        private void OnEnable()
        {
            this.canvasGroup = base.transform.GetComponent<CanvasGroup>();
            FocusManager.Instance.AppendCanvasGroupToActiveLayer(this, base.gameObject);
            this.UpdateUI();
        }

        private void Update()
        {
            if (this.subButton != null && FocusManager.Instance.IsIFocusHandlerOnActiveLayer(this))
            {
                if (FocusManager.Instance.GetFocusedItem() == this.subButton.gameObject)
                {
                    FocusManager.Instance.ShowHints(Hint.Origin.BottomRight, Hint.Orientation.Vertical, HintID.MechanicButton, new Vector2(0f, 90f), new Hint[]
                    {
                        new Hint("common.hint.next_prev_part", "LeftRight", Array.Empty<string>()),
                        new Hint("common.hint.next_prev_root", "UIPageNext", new string[]
                        {
                            "UIPagePrev"
                        })
                    });
                    return;
                }
                FocusManager.Instance.RemoveHints();
            }
        }

        private void UpdateUI()
        {
            Hint[] hints = new Hint[]
            {
            new Hint("common.hint.prev_next", "UIPagePrev", new string[]
            {
                "UIPageNext"
            })
            };
            hints = FocusManager.Instance.TransferHints(hints);
            RectTransform button = FocusManager.Instance.GetButton(hints[0].actions[0], this.shortcutColor);
            if (button != null)
            {
                foreach (object obj in this.anchorPrev.transform)
                {
                    UnityEngine.Object.Destroy(((Transform)obj).gameObject);
                }
                button.transform.SetParent(this.anchorPrev);
                button.pivot = Vector2.one / 2f;
                button.anchorMax = Vector2.one / 2f;
                button.anchorMin = Vector2.one / 2f;
                button.localScale = Vector3.one;
                button.anchoredPosition = Vector2.zero;
            }
            RectTransform button2 = FocusManager.Instance.GetButton(hints[0].actions[1], this.shortcutColor);
            if (button2 != null)
            {
                foreach (object obj2 in this.anchorNext.transform)
                {
                    UnityEngine.Object.Destroy(((Transform)obj2).gameObject);
                }
                button2.transform.SetParent(this.anchorNext);
                button2.pivot = Vector2.one / 2f;
                button2.anchorMax = Vector2.one / 2f;
                button2.anchorMin = Vector2.one / 2f;
                button2.localScale = Vector3.one;
                button2.anchoredPosition = Vector2.zero;
            }
        }

        public void SetConditionBadge(Color color, float percent)
        {
            this.conditionBadge.color = color;
            this.conditionLabel.text = String.Format("{0:F0}%", percent);
        }

        public FindFocusResult FindFocus(bool force)
        {
            if (!base.gameObject.activeSelf || this.subButton == null)
            {
                return FindFocusResult.FAIL;
            }
            FocusManager.Instance.SetFocus(this.subButton.gameObject);
            return FindFocusResult.SUCCESS;
        }

        public void EnableInteraction()
        {
            this.canvasGroup.interactable = true;
        }

        public void DisableInteraction()
        {
            this.canvasGroup.interactable = false;
        }

        public bool HasButton(UnityEngine.UI.Button button)
        {
            CanvasGroup componentInParent = button.gameObject.GetComponentInParent<CanvasGroup>();
            return !(componentInParent == null) && this.HasCanvasGroup(componentInParent);
        }

        public bool HasObject(GameObject obj)
        {
            CanvasGroup componentInParent = obj.GetComponentInParent<CanvasGroup>();
            return !(componentInParent == null) && this.HasCanvasGroup(componentInParent);
        }

        public bool HasCanvasGroup(CanvasGroup cg)
        {
            return this.canvasGroup == cg;
        }

        public Transform GetTransform()
        {
            return base.transform;
        }

        [NonSerialized]
        public int rootIndex;

        [NonSerialized]
        public int rootCount;

        public Text rootLabel;

        public SelectorButton subButton;

        public Image conditionBadge;

        public Text conditionLabel;

        public Color shortcutColor;

        public Transform anchorPrev;

        public Transform anchorNext;

        private CanvasGroup canvasGroup;
    }
}
