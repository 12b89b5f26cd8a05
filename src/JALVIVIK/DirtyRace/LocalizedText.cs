/*
 * A UI Text that, when enabled or given a new key, swaps its font for one suited to the current
 * profile language and fills its text with the translated key. A static per-language table maps
 * the assigned font's name to a replacement font name and a vertical offset factor. Replacement
 * fonts are loaded from Resources once and cached in a static dictionary shared by all instances.
 * The translated string is optionally upper-cased and then wrapped in prefix and suffix. All of
 * this runs only in play mode, so the editor shows the serialized text unchanged.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class LocalizedText : Text
    {
        /// <summary>
        /// Replacement font name, loaded from the Fonts/ resources folder, and a vertical shift
        /// applied as a fraction of the font size.
        /// </summary>
        public class FontData
        {
            public string name;
            public float yOffset;

            public FontData(string name, float yOffset)
            {
                this.name = name;
                this.yOffset = yOffset;
            }
        }

        /// <summary>
        /// The outer key is the language and the inner key is the name of the currently assigned
        /// font. Most languages map the two base fonts one way, while BRA and Japanese map them the
        /// other way with negated offsets. For example, a Japanese swap moves a label by -0.025 of
        /// its size, and a later ENG swap back to BebasNeue adds +0.025, which cancels it.
        /// </summary>
        private static Dictionary<Language, Dictionary<string, FontData>> fontCollections = new Dictionary<Language, Dictionary<string, FontData>>()
        {
            { 
                Language.ESP, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            },

            { 
                Language.ENG, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            },

            { 
                Language.ITA, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            },

            { 
                Language.NED, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            },

            { 
                Language.FRA, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            },

            { 
                Language.BRA, new Dictionary<string, FontData>()
                {
                    {"BebasNeue", new FontData("Bebas_Neue_Cyrillic", -0.025f)   },
                    {"Kalam-Bold", new FontData("Pangolin-Regular", -0.05f) },
                    {"Kalam-Regular", new FontData("Pangolin-Regular", -0.05f) }
                }
            },

            { 
                Language.Swedish, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            },

            { 
                Language.Norwegian, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            },

            { 
                Language.DAN, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            },

            { 
                Language.GER, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            },

            { 
                Language.Thai, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            },

            { 
                Language.Vietnamese, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            },

            { 
                Language.Japanese, new Dictionary<string, FontData>()
                {
                    {"BebasNeue", new FontData("Bebas_Neue_Cyrillic", -0.025f)   },
                    {"Kalam-Bold", new FontData("Pangolin-Regular", -0.05f) },
                    {"Kalam-Regular", new FontData("Pangolin-Regular", -0.05f) }
                }
            },

            { 
                Language.Chinese, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            },

            { 
                Language.Korean, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            },

            { 
                Language.Indonesian, new Dictionary<string, FontData>()
                {
                    {"Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f)   },
                    {"Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) },
                }
            }

        };

        /// <summary>
        /// Translation key; whitespace is trimmed only when it is set through the Key property, not
        /// when it is assigned in the inspector.
        /// </summary>
        [SerializeField]
        private string key = "";
        [System.Serializable]
        public class LineSpacing
        {
            public string name;
            public float lineSpacing;
        }
        /// <summary>
        /// Per-font line spacing, matched against the replacement font name after a swap; if no
        /// entry matches, the current lineSpacing is kept.
        /// </summary>
        [SerializeField]
        public List<LineSpacing> lineSpacings = new List<LineSpacing>();
        public string prefix;
        public string suffix;
        /// <summary>
        /// When non-empty, passed to the i18n call together with the key.
        /// </summary>
        public string param;
        public bool upperCase;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Runs on each enable, so a language change takes effect the next time the object is
            // re-enabled or its Key is set.
            UpdateText();
        }

        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                // Setting Key reruns the whole update, including the font check and the position
                // shift.
                key = value.Trim();
                UpdateText();
            }
        }

        public void UpdateText()
        {
            if (Application.isPlaying)
            {
                // The font is swapped only when one is assigned and both the language and the
                // current font name have an entry; otherwise the font is left alone and only the
                // text is updated.
                if (font)
                {
                    string fontName = font.name;
                    Language lang = Profile.Instance.currentLang;
                    
                    // Note: Crude check to see if font needs to be changed based on language.
                    if (fontCollections.ContainsKey(lang))
                    {
                        Dictionary<string, FontData> fontCollection = fontCollections[lang];
                        if (fontCollection.ContainsKey(fontName))
                        {
                            string path = fontsPath + fontCollection[fontName].name;

                            // Keyed by resource path, so each replacement font is loaded once for
                            // all instances.
                            if (!fonts.ContainsKey(path))
                            {
                                fonts[path] = Resources.Load<Font>(path);
                            }

                            // After the swap the font's name is normally the replacement name,
                            // which is not a key in the same language's table. A repeat call with
                            // the same language therefore finds no entry and does not shift the
                            // position again.
                            font = fonts[path];

                            // find the line spacing for the new font
                            foreach (LineSpacing ls in lineSpacings)
                            {
                                if (ls.name == fontCollection[fontName].name)
                                {
                                    lineSpacing = ls.lineSpacing;
                                    break;
                                }
                            }

                            // The offset scales with the font size: at size 40, a factor of 0.025
                            // moves the rect up by 1 unit, and -0.05 moves it down by 2.
                            var p = rectTransform.anchoredPosition;
                            p.y += fontSize * fontCollection[fontName].yOffset;
                            rectTransform.anchoredPosition = p;
                        }
                    }
                }

                // An empty key leaves the existing text untouched, so static labels still get the
                // font swap.
                if (key.Length > 0)
                {
                    // Case is applied before prefix and suffix, so those keep their own casing;
                    // with prefix "x ", translated text "go" and upperCase set, the result is "x
                    // GO".
                    string tr = string.IsNullOrEmpty(param) ? key.i18n() : key.i18n(param);

                    if (upperCase)
                        tr = tr.ToUpper();

                    if (!string.IsNullOrEmpty(prefix))
                        tr = prefix + tr;
                    if (!string.IsNullOrEmpty(suffix))
                        tr = tr + suffix;

                    text = tr;
                }
            }
        }

        /// <summary>
        /// Relative to a Resources folder.
        /// </summary>
        private static string fontsPath = "Fonts/";
        private static Dictionary<string, Font> fonts = new Dictionary<string, Font>();
    }
}
