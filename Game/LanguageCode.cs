/// <summary>
/// The languages that need a font of their own.
/// </summary>
public enum LanguageCode
{
    JA,
    KO,
    ZH_CN,
    ZH_TW
}
