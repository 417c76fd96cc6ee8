namespace ASRepository
{
    /// <summary>
    /// Language of the data, by the language id the product is installed with (9 = English).
    /// </summary>
    public enum eLanguageID
    {
        EnglishInternational = 9,
        Cesky = 1029,
        Deutsch = 1031,
        USEnglish = 1033,
        Spanish = 1034,
        Francais = 1036,
        Italian = 1040,
        Polish = 1045,
        BrazilPortuguese = 1046,
        Romanian = 1048,
        Russian = 1049,
        English = 2057,
        USFrench = 3084
    }

    public delegate void LanguageChangedEventHandler(object sender, LanguageChangedEventArgs e);
}
