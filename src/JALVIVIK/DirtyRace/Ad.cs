/*
 * Holds one classified ad whose title and text are stored as localization keys and resolved
 * through I18n only when read. Format fills the [brand], [type] and [name] placeholders from
 * brand, model and the first entry of items or blueprints, choosing a car or part lookup key by
 * category. The constructor starts each ad as Available, with empty item and blueprint arrays, a
 * modifier of 1 and no strikethrough (-1).
 */
using UnityEngine;
using System.Xml.Serialization;
using System;

namespace JALVIVIK.DirtyRace
{
    public class Ad
    {
        public enum Category { Any, News, Newcar, Usedcar, Parts, Cooling, Electric, Interior, Engine, Filter, Suspension, Drive, Swaybar, Brake, Rim, Tire, Wheel, Gear, Exhaust, Body };
        public enum Status { NotAvailable, Available, Sold, ExpiredHidden, Expired };
        public Category category;
        public string[] items;
        public string id;
        public string brand;
        public string model;
        private string title;
        private string text;
        public float price;
        public float modifier;
        public Status status;
        public int counter;
        public bool favorite;
        public string[] blueprints;
        public int strikethrough;
        public bool inNewspaper;

        /// <summary>
        /// Unlike Text, the title key is looked up without checking that it exists first.
        /// </summary>
        public string Title { get { return Format(I18n.Instance.Get(title)); } set { title = value; } }

        public string Text
        {
            get
            {
                // A text key missing from I18n yields an empty string, so an ad may have a title
                // only.
                if (!I18n.Instance.ContainsKey(text))
                    return "";
                else
                    return Format(I18n.Instance.Get(text));
            }
            set { text = value; }
        }

        public Ad()
        {
            items = new string[0];
            blueprints = new string[0];
            model = "";
            brand = "";
            modifier = 1f;
            status = Status.Available;
            counter = 0;
            favorite = false;
            strikethrough = -1;
            inNewspaper = false;
        }

        public override string ToString()
        {
            // Uses the Title and Text properties, so each call does localization lookups and
            // placeholder substitution.
            return string.Format("id:{0} category:{1} title:{2} price:{3} text:{4}", id, category, Title, price, Text);
        }

        // What a horror...
        private string Format(string ret)
        {
            ret = ret.Trim();
            if (ret.Contains("[brand]"))
                ret = ret.Replace("[brand]", I18n.Instance.Get(string.Format("vcomp.brand.{0}", brand)));
            if (ret.Contains("[type]"))
                ret = ret.Replace("[type]", I18n.Instance.Get(string.Format("vcomp.id.{0}", model)));
            if (ret.Contains("[name]"))
            {
                // Car ads name the car from items[0], so they need at least one item.
                if (category == Category.Newcar || category == Category.Usedcar)
                    ret = ret.Replace("[name]", I18n.Instance.Get(string.Format("vcomp.car.{0}", items[0])));
                else
                {
                    // Part ads use items[0], or blueprints[0] when items is empty, so at least one
                    // of the two arrays must hold an entry.
                    string s = string.Format("vcomp.name.{0}", items.Length == 0 ? blueprints[0] : items[0]);
                    ret = ret.Replace("[name]", I18n.Instance.Get(s));
                }
            }
            // Every comma in the result becomes "%2c"; for example "Red, fast" is returned as
            // "Red%2c fast".
            return ret.Replace(",", "%2c"); //Cries :'(
        }
    }
}
