using UnityEngine;
using UnityEngine.SceneManagement;

namespace JALVIVIK.DirtyRace
{
    // The loading screen: shown over everything while the next level loads.
    public class Loader : MonoBehaviour
    {
        public static Loader CreateUI()
        {
            return GM.Instance.CreateUI("Loader", 1000).GetComponent<Loader>();
        }

        public void LoadLevel(string levelName)
        {
            SceneManager.LoadScene(levelName);
        }
    }
}
