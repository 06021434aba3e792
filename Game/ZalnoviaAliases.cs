/*
 * Closes SerializableEnum<T> over each game enum as a concrete [Serializable] class, so fields of
 * these types can be serialized and their enum set through Value. Some types add a parameterless
 * constructor that sets None; the others leave Value as the base class sets it.
 */
using System;
using UnityEngine;

[Serializable]
public class AmbientClipNamesClass : SerializableEnum<AmbientClipNames>
{ public AmbientClipNamesClass(AmbientClipNames a) {Value = a;} }

[Serializable]
public class BackActionTypeClass : SerializableEnum<BackActionType>
{ public BackActionTypeClass(BackActionType a) {Value = a;} }

[Serializable]
public class ButtonActionTypeClass : SerializableEnum<ButtonActionType>
{
	public ButtonActionTypeClass()
	{
		Value = ButtonActionType.None;
	}

	public ButtonActionTypeClass(ButtonActionType a)
	{
		Value = a;
	}
}

[Serializable]
public class ButtonAnimationNamesClass : SerializableEnum<ButtonAnimationNames>
{ public ButtonAnimationNamesClass(ButtonAnimationNames a) {Value = a;} }

[Serializable]
public class LocalisationKeysClass : SerializableEnum<LocalisationKeys>
{
	public LocalisationKeysClass()
	{
		Value = LocalisationKeys.None;
	}

	public LocalisationKeysClass(LocalisationKeys a)
	{
		Value = a;
	}
}

[Serializable]
public class MusicClipNamesClass : SerializableEnum<MusicClipNames>
{ public MusicClipNamesClass(MusicClipNames a) {Value = a;} }

[Serializable]
public class OptionalOverlayNamesClass : OverlayNamesClass
{
	/// <summary>
	/// Extra state saved with an optional overlay. None is the first member, so it is the default
	/// value.
	/// </summary>
	public enum StateName
	{
		None,
		Active,
		Disabled,
		ActiveOneShot,
		DisabledOneShot
	}

	/// <summary>
	/// Leaves State at its default, None.
	/// </summary>
	public OptionalOverlayNamesClass(OverlayNames a)
	{
		Value = a;
	}

	public OptionalOverlayNamesClass(OverlayNames a, StateName state)
	{
		Value = a;
		State = state;
	}

	public StateName State
	{
		get { return m_state; }
		set { m_state = value; }
	}

	/// <summary>
	/// The field is private, so [SerializeField] is what lets Unity save State.
	/// </summary>
	[SerializeField] private StateName m_state;		
}

[Serializable]
public class OverlayNamesClass : SerializableEnum<OverlayNames>
{ 
	/// <summary>
	/// OptionalOverlayNamesClass's constructors call this parameterless base constructor
	/// implicitly, so removing it would break that subclass.
	/// </summary>
	public OverlayNamesClass() {}
	public OverlayNamesClass(OverlayNames a) {Value = a;} 
}

[Serializable]
public class PopupNamesClass : SerializableEnum<PopupNames>
{ 
	/// <summary>
	/// Value is never set here, so it keeps whatever SerializableEnum gives it or whatever
	/// deserialization writes.
	/// </summary>
	public PopupNamesClass() {}
}

[Serializable]
public class RapidActionTypeClass : SerializableEnum<RapidActionType>
{ 
	public RapidActionTypeClass()
	{
	}
}

[Serializable]
public class ScreenAnimationNamesClass : SerializableEnum<ScreenAnimationNames>
{ public ScreenAnimationNamesClass(ScreenAnimationNames a) {Value = a;} }

[Serializable]
public class ScreenNamesClass : SerializableEnum<ScreenNames>
{
	public ScreenNamesClass()
	{
	}

	public ScreenNamesClass(ScreenNames value)
	{
		Value = value;
	}
}

[Serializable]
public class SoundClipNamesClass : SerializableEnum<SoundClipNames>
{ public SoundClipNamesClass(SoundClipNames a) {Value = a;} }

[Serializable]
public class UITagNamesClass : SerializableEnum<UITagNames>
{ public UITagNamesClass(UITagNames a) {Value = a;} }
