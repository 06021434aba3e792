/*
 * At Start, fills the ID label with "ID: " plus the current save's ID, falling back to a value
 * stored in ZalnoviaPlayerPrefs, or blanks it when neither exists, and shows the version as "v"
 * plus Application.version.
 */
using UnityEngine;

public class UIBootScreenLabels : MonoBehaviour
{
	[SerializeField]
	private ZalnoviaText m_zalnoviaID;
	[SerializeField]
	private ZalnoviaText m_appVersion;

	private void Start()
	{
		string zalnoviaID = ZalnoviaSaveManager<Save>.Current.GetZalnoviaId();
		if(string.IsNullOrEmpty(zalnoviaID))
		{
			zalnoviaID = ZalnoviaPlayerPrefs.GetString( "lastknownZalnoviaID", string.Empty, true );
		}

		if ( !string.IsNullOrEmpty(zalnoviaID) )
		{
			m_zalnoviaID.text = "ID: " + zalnoviaID;
		}
		else
		{
			m_zalnoviaID.text = string.Empty;
		}

		m_appVersion.text = "v" + Application.version;
	}
}
