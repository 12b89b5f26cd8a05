using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JALVIVIK.DirtyRace
{
    // The loading screen: shown over everything while the next level loads, for the frames a load takes.
    public class Loader : MonoBehaviour
    {
        /// <summary>
        /// Number of frames to wait before loading. At 60 frames per second, 30 frames is half a
        /// second.
        /// </summary>
        const int loadingFrames = 30;

        public static Loader CreateUI()
        {
            return GM.Instance.CreateUI("Loader", 1000).GetComponent<Loader>();
        }

        public void LoadLevel(string levelName)
        {
            StartCoroutine(Load(levelName));
        }

        /// <summary>
        /// The scene load is only requested after the wait, so the loading screen has those frames
        /// on show first.
        /// </summary>
        IEnumerator Load(string levelName)
        {
            for (int frame = 0; frame < loadingFrames; frame++)
            {
                yield return null;
            }
            SceneManager.LoadScene(levelName);
        }
    }
}
