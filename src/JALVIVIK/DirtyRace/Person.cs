// ReSharper disable CheckNamespace

namespace JALVIVIK.DirtyRace
{
    public class Person
    {

        public const string Player = "player";

        public const string Charlie = "charlie";

        /// <summary>
        /// A PLAYER-type person uses the live player name from GM; any other person's name comes
        /// from the localization key "drivers.&lt;name&gt;.name", for example
        /// "drivers.charlie.name".
        /// </summary>
        public string Name
        {
            get
            {
                if (_personType == PersonType.PLAYER)
                    return GM.Instance.Player.Name; 
                else
                    return I18nExtension.i18n(string.Format("drivers.{0}.name", _name));
            }
        }

        /// <summary>
        /// Always reads the localization key "drivers.&lt;name&gt;.address", whatever the person
        /// type.
        /// </summary>
        public string Address
        {
            get
            {
                return I18nExtension.i18n(string.Format("drivers.{0}.address", _name));
            }
        }

        private readonly PersonType _personType;
        private readonly string _name;

        public Person(PersonType type, string personName)
        {
            _personType = type;
            _name = personName;
        }
    }
}
