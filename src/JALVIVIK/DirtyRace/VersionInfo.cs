/*
 * On Awake, fills this object's LocalizedText with GM.VersionNumber. When pb is empty, the number
 * goes in as the param. Otherwise the text is built from the key's translation and a
 * common.published_by line, and the key is cleared. UpdateText then refreshes the shown text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class VersionInfo : MonoBehaviour
    {
        private LocalizedText versionText;

        private void Awake()
        {
            versionText = gameObject.GetComponent<LocalizedText>();
            if(versionText != null)
            {                                
                string pb = "";
                if (string.IsNullOrEmpty(pb))
                    versionText.param = GM.VersionNumber;
                else
                {
                    versionText.text = string.Format("{0} {1}", versionText.Key.i18n(GM.VersionNumber), "common.published_by".i18n(pb));
                    versionText.Key = "";
                }

                versionText.UpdateText();
            }
        }
    }
}
