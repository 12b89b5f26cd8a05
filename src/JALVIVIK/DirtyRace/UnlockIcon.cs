/*
 * When enabled, shows whether a track is unlocked. The track counts as unlocked if any available
 * race result has its trackID and, unless raceMode is NONE, its mode. A child Image named
 * Image_lock is shown only while locked. Other child Images are dimmed to 0.25 alpha when locked
 * and are white otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class UnlockIcon : MonoBehaviour
    {
        public string track;
        public Race.Mode raceMode;

        private void OnEnable()
        {
            RaceResult[] results = RaceManager.Instance.GetAvailableRaces(false);
            bool locked = true;
            foreach (RaceResult r in results)
            {
                if (track == r.trackID && (raceMode == Race.Mode.NONE || raceMode == r.mode))
                {
                    locked = false;
                    break;
                }
            }

            // Only direct children are checked, and children without an Image are skipped.
            foreach (Transform t in transform)
            {
                Image im = t.gameObject.GetComponent<Image>();
                if (im != null)
                {
                    if (im.name == "Image_lock")
                    {
                        t.gameObject.SetActive(locked);
                        im.color = Color.white;
                    }
                    else
                    {
                        if (locked)
                            im.color = new Color(1, 1, 1, 0.25f);
                        else
                            im.color = Color.white;
                    }
                }
            }
        }
    }
}
