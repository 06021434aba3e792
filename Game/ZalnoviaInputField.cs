using UnityEngine.UI;

/// <summary>
/// The game's UI text input (the newsletter opt-in form).
/// </summary>
public class ZalnoviaInputField : InputField
{
}
