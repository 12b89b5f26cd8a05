using UnityEngine;
using UnityEngine.SceneManagement;

namespace JALVIVIK.DirtyRace
{
    // The loading screen: shown over everything while the next level loads.
    public class Loader : MonoBehaviour
    {
        public static Loader CreateUI()
        {
            GameObject ui = GM.Instance.CreateUI("Loader", 1000);
            if (ui == null)
                ui = new GameObject("Loader");
            Loader loader = ui.GetComponent<Loader>();
            return loader != null ? loader : ui.AddComponent<Loader>();
        }

        public void LoadLevel(string levelName)
        {
            SceneManager.LoadScene(levelName);
        }
    }
}
