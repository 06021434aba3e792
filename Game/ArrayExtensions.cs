/// <summary>
/// Helpers on arrays.
/// </summary>
public static class ArrayExtensions
{
    /// <summary>
    /// Sets every element to the value and returns the array.
    /// </summary>
    public static T[] Populate<T>(this T[] array, T value)
    {
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = value;
        }
        return array;
    }
}
