namespace JALVIVIK.DirtyRace
{
    // The name is the folder of the translations under Resources/Localization.
    public enum Language
    {
        /// <summary>
        /// NONE is first, so it is the default value of any Language field that was never set.
        /// </summary>
        NONE,
        AUS,
        ENG,
        GER,
        FRA,
        ESP,
        ITA,
        POL,
        BRA,
        DAN,
        TUR,
        CZE,
        NED,
        HUN,
        UKR,
        ROM,
        RUS,
        Swedish,
        Norwegian,
        Thai,
        Vietnamese,
        Japanese,
        Chinese,
        Korean,
        Indonesian
    }
}
