/// <summary>
/// Looks for the UI element carrying its tag (routed as ZalnoviaUIEventCode.FindUITag).
/// </summary>
public interface ITagSearcher
{
}
