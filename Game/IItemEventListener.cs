/// <summary>
/// Marks an item of a scroller that takes the scroller's item events.
/// </summary>
public interface IItemEventListener
{
}
