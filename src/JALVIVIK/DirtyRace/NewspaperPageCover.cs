/*
 * Shows the newspaper cover page: it reads the "cover" index from the game's newspaper content and
 * loads the matching sprite from Resources when the shown sprite differs; the page never takes
 * focus.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class NewspaperPageCover : NewspaperPage
    {
        public const int numberOfCovers = 4;

        public override bool FindFocus()
        {
            return false;
        }

        public override void UpdateUI()
        {
            int type = GM.Instance.Newspaper.content["cover"];
            // D2 pads the index to two digits, so index 3 gives "newspaper_cover_03".
            string spriteName = string.Format("newspaper_cover_{0:D2}", type);

            Image image = this.GetComponent<Image>();

            if(image != null)
            {
                if(image.sprite == null || image.sprite.name != spriteName)
                {
                    image.sprite = Resources.Load<Sprite>(string.Format("NewsPaper/{0}", spriteName));
                }
            }
        }
    }
}
