/*
 * Fills the three ad images on a newspaper news page from indices held in the game's newspaper
 * content. Each slot maps its index to a sprite name through the inspector-assigned arrays and
 * falls back to a fixed ad name when the entry is empty. A slot reloads its sprite from Resources
 * only when the current sprite's name differs. The page never takes focus.
 */
using UnityEngine;
using UnityEngine.UI;

using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class NewspaperPageNews : NewspaperPage
    {
        public Image fullSizeAd;
        public Image halfSizeAdLeft;
        public Image halfSizeAdRight;
        public string[] fullSizeAds;
        public string[] halfSizeAds;
        public string[] halfSizeDLCAds;

        public const int numberOfFullSizeAds = 2;
        public const int numberOfHalfSizeAds = 5;

        private void Awake()
        {
           
        }

        public override bool FindFocus()
        {
            return false;
        }

        public override void UpdateUI()
        {
            {
                int type = GM.Instance.Newspaper.content["news_left_bottom"];
                // The stored value indexes fullSizeAds directly, so it must be within that array's
                // bounds.
                string spriteName = fullSizeAds[type];
                if(string.IsNullOrEmpty(spriteName))
                {
                    spriteName = string.Format("newspaper_ad_full_discord");
                }

                if(fullSizeAd != null)
                {
                    // Comparing by name skips the Resources load when the right sprite is already
                    // shown, so repeated UpdateUI calls are cheap.
                    if(fullSizeAd.sprite == null || fullSizeAd.sprite.name != spriteName)
                    {
                        fullSizeAd.sprite = Resources.Load<Sprite>(string.Format("NewsPaper/{0}", spriteName));
                    }
                }
            }

            {
                int type = GM.Instance.Newspaper.content["news_left_top_0"];
                // Values of 100 and above select the half-size ads after subtracting 100, so 102
                // gives halfSizeAds[2]; values below 100 index halfSizeDLCAds directly, so 2 gives
                // halfSizeDLCAds[2].
                string spriteName = (type >= 100 ? halfSizeAds[type - 100] : halfSizeDLCAds[type]);

                if(string.IsNullOrEmpty(spriteName))
                {
                    spriteName = string.Format("newspaper_ad_full_discord");
                }

                // The content key "news_left_top_0" fills the right half-size image.
                if(halfSizeAdRight != null)
                {
                    if(halfSizeAdRight.sprite == null || halfSizeAdRight.sprite.name != spriteName)
                    {
                        halfSizeAdRight.sprite = Resources.Load<Sprite>(string.Format("NewsPaper/{0}", spriteName));
                    }
                }
            }

            {
                int type = GM.Instance.Newspaper.content["news_left_top_1"];
                string spriteName = (type >= 100 ? halfSizeAds[type - 100] : halfSizeDLCAds[type]);
                if(string.IsNullOrEmpty(spriteName))
                {
                    spriteName = string.Format("newspaper_ad_full_discord");
                }

                // The content key "news_left_top_1" fills the left half-size image.
                if(halfSizeAdLeft != null)
                {
                    if(halfSizeAdLeft.sprite == null || halfSizeAdLeft.sprite.name != spriteName)
                    {
                        halfSizeAdLeft.sprite = Resources.Load<Sprite>(string.Format("NewsPaper/{0}", spriteName));
                    }
                }
            }
        }
    }
}
