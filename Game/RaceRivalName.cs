/*
 * Writes the rival's user name to whichever of the two text components sits on the same object,
 * looking them up on the first refresh. A non-zero key formats the name; a zero key leaves it raw.
 */
using TMPro;
using UnityEngine;

public class RaceRivalName : RaceRivalBase
{
	[SerializeField]
	private LocalisationKeysClass FormattingLoc;

	private ZalnoviaText m_name;

	private ZalnoviaTextPro m_namePro;

	protected override void UpdateInfo()
	{
		if (m_name == null)
		{
			m_name = GetComponent<ZalnoviaText>();
		}
		if (m_namePro == null)
		{
			m_namePro = GetComponent<ZalnoviaTextPro>();
		}
		string text = Game.Get.RivalProfile.Current.UserName;
		if (FormattingLoc.Value != 0)
		{
			text = Game.Localise(FormattingLoc.Value, text);
		}
		if (m_name != null)
		{
			m_name.text = text;
		}
		if (m_namePro != null)
		{
			m_namePro.text = text;
		}
	}
}
