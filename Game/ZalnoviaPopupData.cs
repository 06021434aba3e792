/// <summary>
/// Payload of a popup: its title and body, each a localisation key or a text.
/// </summary>
public class ZalnoviaPopupData : ZalnoviaScreenData
{
    private readonly LocalisationKeys m_titleKey;
    private readonly LocalisationKeys m_bodyKey;
    private readonly string m_title;
    private readonly string m_body;

    public ZalnoviaPopupData(LocalisationKeys title, LocalisationKeys body)
    {
        m_titleKey = title;
        m_bodyKey = body;
    }

    public ZalnoviaPopupData(LocalisationKeys title, string body)
    {
        m_titleKey = title;
        m_body = body;
    }

    public ZalnoviaPopupData(string title, LocalisationKeys body)
    {
        m_title = title;
        m_bodyKey = body;
    }

    public ZalnoviaPopupData(string title, string body)
    {
        m_title = title;
        m_body = body;
    }

    /// <summary>
    /// A key is localised when read, in the language of that moment.
    /// </summary>
    public string Title
    {
        get { return m_titleKey != LocalisationKeys.None ? ZalnoviaText.Localise(m_titleKey) : m_title; }
    }

    public string Body
    {
        get { return m_bodyKey != LocalisationKeys.None ? ZalnoviaText.Localise(m_bodyKey) : m_body; }
    }
}
