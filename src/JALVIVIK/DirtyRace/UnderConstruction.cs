/*
 * A button handler that asks GM to load the level named in levelToLoad when clicked.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class UnderConstruction : MonoBehaviour
    {
        public string levelToLoad;

        #region UnderConstruction

        public void OnClick()
        {
            GM.Instance.LoadLevel(levelToLoad);
        }

        #endregion
    }
}
