/*
 * Shows a pulsing indicator and removes it once a "hide_disk_access_indicator" UI event has
 * arrived and at least minimumLifeInSeconds have passed since it was enabled. The pulse runs on
 * unscaled time, so it keeps going while game time is paused.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class DiskAccessIndicator : MonoBehaviour
    {
        [SerializeField]
        private float minimumLifeInSeconds = 1f;

        public LocalizedText label;
        public Image image;

        float alpha = 0;
        bool increasing = true;

        Color color;
        bool dismissable = false;
        float remainingTime = 0;

        void Awake()
        {
        }

        private void OnEnable()
        {
            remainingTime = minimumLifeInSeconds;
            GM.OnUIEvent += ProcessUIEvent;
            color = label.color;
            alpha = 0;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        // Update is called once per frame
        void Update()
        {
            if (dismissable && remainingTime <= 0)
            {
                Destroy(gameObject);
            }

            float dt = Time.unscaledDeltaTime;

            remainingTime -= dt;
            if (alpha >= 1)
                increasing = false;

            if (alpha <= 0.3f)
                increasing = true;

            // Alpha rises at 2 per second and falls at 1 per second between 0.3 and 1. A fade-in
            // takes about 0.35 s and a fade-out about 0.7 s, starting from 0 on each enable.
            alpha += increasing ? dt * 2 : -dt;

            color.a = alpha;
            label.color = color;
            image.color = color;
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "hide_disk_access_indicator")
            {
                dismissable = true;
            }
        }
    }
}
