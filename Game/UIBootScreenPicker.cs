/*
 * On Awake, shows the first-boot screen only while the "IsFirstBoot" PlayerPrefs key is absent,
 * then writes that key so every later launch shows the normal screen.
 */
using UnityEngine;


public class UIBootScreenPicker :  MonoBehaviour
{
	private const string						k_isFirstBootKey = "IsFirstBoot";

	[SerializeField]
	private GameObject							m_firstBootScreen;
	[SerializeField]
	private GameObject							m_normalBootScreen;

	void Awake()
	{
		if ( !PlayerPrefs.HasKey( k_isFirstBootKey ) )
		{
			m_firstBootScreen.SetActive( true );
			m_normalBootScreen.SetActive( false );

			PlayerPrefs.SetString( k_isFirstBootKey, string.Empty );
		}
		else
		{
			m_normalBootScreen.SetActive( true );
			m_firstBootScreen.SetActive( false );
		}
	}

}
