/// <summary>
/// Marks a component that is copied into a newer form and then retired.
/// </summary>
public interface ICloneAndDeprecate
{
}
