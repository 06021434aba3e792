/*
 * Holds a full string and writes it, or an empty string, to whichever of a ZalnoviaText and a
 * ZalnoviaTextPro sit on the same GameObject. The animating flag is set from outside through
 * MessageStarted and MessageFinished, and OnDisable also clears it.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class UIAnimatedText : MonoBehaviour
{
	private ZalnoviaText      m_text;
	private ZalnoviaTextPro   m_textPro;
	private string         m_fullText;
	private bool           m_isAnimating;

	[SerializeField]
	public float           m_delay = .5f;
	[SerializeField]
	public float           m_secondsPerLetter = .05f;

	public bool IsAnimating { get { return m_isAnimating; } }

	private void Awake()
	{
		m_text = GetComponent< ZalnoviaText >();
		m_textPro = GetComponent< ZalnoviaTextPro >();
	}

	/// <summary>
	/// Both components are blanked but m_fullText is kept, so Display or Skip after re-enabling
	/// shows the stored text again.
	/// </summary>
	private void OnDisable()
	{
		SetText( string.Empty );
		m_isAnimating = false;
	}

	public void Display()
	{
		SetText( m_fullText );
	}

	public void UpdateText( string text )
	{
		m_fullText = text;
	}

	public void Skip()
	{
		SetText( m_fullText );
	}

	private void SetText(string text)
	{
		if( m_text != null )
		{
			m_text.text = text;
		}
		if( m_textPro != null )
		{
			m_textPro.text = text;
		}
	}

	//This is a hack to fix improperly formatted custom tags, ie we have </size> on the end but we're missing the <size> at the front
	private string FixClosedTags(string text)
	{
		// Each closing tag's name is checked, and one opening tag is prepended for each closing
		// tag that has no opener: "abc</size>" has one close and no open, so it becomes
		// "<size>abc</size>".
		Regex regex = new Regex("</([a-zA-Z]+)>");
		MatchCollection mCol = regex.Matches(text);
		for(int i = 0; i < mCol.Count; i++)
		{
			string name = mCol[i].Groups[1].Value;
			Regex rClose = new Regex("</"+name+">");
			MatchCollection closeTags = rClose.Matches(text);
			Regex rOpen = new Regex("<"+name+">");
			MatchCollection openTags = rOpen.Matches(text);

			for(int j = openTags.Count; j < closeTags.Count; j++)
			{
				if(name == "color")
				{
					text = string.Format("<{0}=#ffffff00>{1}", name, text);
				}
				else
				{
					text = string.Format("<{0}>{1}", name, text);
				}
			}
		}
		return text;
	}

	public void MessageFinished()
	{
		m_isAnimating = false;
	}

	public void MessageStarted()
	{
		m_isAnimating = true;
	}
}
