/*
 * Defines a hint value made of a title and an ordered list of actions, plus enums for an origin
 * corner and a layout direction. A Unity component holds inspector references to a label template,
 * a keycap template, a root transform and a background rect.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public struct Hint
    {
        public string title;
        public string[] actions;

        public enum Origin
        {
            BottomLeft, BottomRight
        }

        public enum Orientation
        {
            Horizontal, Vertical
        }

        /// <summary>
        /// Packs the required first action and any extras into one array, so actions always has at
        /// least one entry; Hint("k", "a", "b", "c") yields title "k" and actions ["a", "b", "c"].
        /// </summary>
        public Hint(string key, string firstAction, params string[] additionalActions)
        {
            title = key;

            actions = new string[1 + additionalActions.Length];
            actions[0] = firstAction;
            for (int i = 0; i < additionalActions.Length; i++)
            {
                actions[i + 1] = additionalActions[i];
            }
        }
    }

    public class HintHelper : MonoBehaviour
    {
        public LocalizedText labelTemplate;
        public GameObject   keycapTemplate;
        public Transform    root;
        public RectTransform background;

        private void Awake()
        {
        }
    }
}
