/// <summary>
/// Empty base type for the payloads that ZalnoviaScreenBase&lt;T&gt; receives through
/// RefreshContent.
/// </summary>
public class ZalnoviaScreenData { }
