/*
 * Shows a localised subtitle whose key and duration arrive as one "key,seconds" string, and hides
 * its object again once that time has passed.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    [RequireComponent(typeof(LocalizedText))]
    public class Subtitle : MonoBehaviour
    {
        public LocalizedText text;

        /// <summary>
        /// Time.time at which the subtitle hides; while it is 0, an active subtitle hides on its
        /// first Update.
        /// </summary>
        private float time = 0;
        
        private void Awake()
        {
            text.gameObject.SetActive(false);
        }
        
        void Update()
        {
            if (gameObject.activeInHierarchy && Time.time > time)
            {
                Hide();
            }
        }

        /// <summary>
        /// Acts only on exactly two comma-separated parts, an existing I18n key and a duration
        /// parsed with invariant culture; for example, "key,2.5" shows for 2.5 seconds, and any
        /// other input is ignored.
        /// </summary>
        public void Show(string data)
        {
            string[] tempData = data.Split(',');
            float duration = 0.0f;

            if (tempData.Length == 2)
            {
                if (I18n.Instance.ContainsKey(tempData[0]) && float.TryParse(tempData[1], NumberStyles.Float, CultureInfo.InvariantCulture, out duration))
                {
                    text.Key = tempData[0];
                    time = Time.time + duration;
                    gameObject.SetActive(true);
                }
            }
        }
        
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
