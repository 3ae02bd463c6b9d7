// Stand-in for Unity's Localization package, which is not rebuilt here: the game's language,
// which the host part sets.
namespace UnityEngine.Localization.Settings;

public static class LocalizationSettings
{
    public static Locale? SelectedLocale { get; set; }
}

public class Locale
{
    public LocaleIdentifier Identifier { get; private init; }

    public static Locale CreateLocale(string code) => new() { Identifier = new LocaleIdentifier { Code = code } };
}

public struct LocaleIdentifier
{
    public string Code { get; init; }
}
