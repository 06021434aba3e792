/*
 * Plays the level-up reveal for a driver or component card. OnDataReceived fills the header and
 * shows the card's stats at its next level, and Begin resets the animators and picks the stats
 * that change. The Start trigger fires once the popup has transitioned in. AnimateStatBars turns
 * the changed stats on one by one. A tap either skips that sequence or, once it is done, fires
 * Finish, and AnimationFinish closes the popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UILevelUpPopup : ZalnoviaPopupBase<UICardInfoPopup.Data>
{
	#region Property Bindings

	[Header("Level Up Popup")]
	[SerializeField] private ZalnoviaAnimatedUI m_animator;

	[SerializeField] private ZalnoviaText m_name;
	[SerializeField] [Multiline] string m_levelFormat;
	[SerializeField] private ZalnoviaText m_nextLevel;
	[SerializeField] private ZalnoviaText m_currentLevel;
	[SerializeField] private ZalnoviaText m_cardsCount;
	[SerializeField] private ZalnoviaImage m_icon;

	[Header("Driver")]
	[SerializeField] private UICardStats m_driverStats;

	[Header("Component")]
	[SerializeField] private UICardStats m_componentStats;
	#endregion

	#region Local Variables

	UICardStat[] m_allStats;
	List<ZalnoviaAnimatedUI> m_allStatsAnimators;
	List<ZalnoviaAnimatedUI> m_statsToAnimate = new List<ZalnoviaAnimatedUI>();

	float m_tapTimer;
	bool m_didFinishAnimatingStats = false;
	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();

		// Includes inactive children. m_allStatsAnimators is filled in the same order, so index i
		// in both lists refers to the same stat.
		m_allStats = GetComponentsInChildren<UICardStat>(true);
		m_allStatsAnimators = new List<ZalnoviaAnimatedUI>(m_allStats.Length);
		foreach (UICardStat stat in m_allStats)
		{
			m_allStatsAnimators.Add(stat.GetComponent<ZalnoviaAnimatedUI>());
		}
	}

	#endregion

	#region Setup Methods

	protected override void OnDataReceived(UICardInfoPopup.Data data)
	{
		base.OnDataReceived(data);
		
		Card card = data.Card;
		// The driver branch is taken whenever data.m_driver is set; otherwise the component branch
		// is used.
		bool isDriver = (data.m_driver != null);
		Sprite iconSprite = null;

		if (isDriver)
		{
			iconSprite = Resources.Load<Sprite>(data.m_driver.Icon);
		}
		else
		{
			iconSprite = Game.Palette.ComponentImage(data.m_component);
		}

		string[] namesArray = card.FirstLastNames();
		string guid = card.GUID;
		int cardLevel = card.Level;
		int cardCount = Game.CardManager.GetCardRecordAmount(guid);
		int cardsToUpgrade = card.CardsToUpgrade;


		// The name array is passed as the format arguments, so m_levelFormat places the names with
		// {0}, {1} and so on.
		m_name.text = string.Format(m_levelFormat, namesArray);
		m_icon.sprite = iconSprite;
		m_currentLevel.text = cardLevel.ToString();
		m_nextLevel.text = (cardLevel + 1).ToString();
		// Shows owned cards against the cards needed, for example "7|10".
		m_cardsCount.text = string.Format("{0}|{1}", cardCount, cardsToUpgrade);

		m_driverStats.gameObject.SetActive(isDriver);
		m_componentStats.gameObject.SetActive(!isDriver);

		if (isDriver)
		{
			m_driverStats.Show<DriverCard>(Game.CardManager.GetDriverCard(guid, cardLevel + 1), m_data.m_driver, false);
		}
		else
		{
			m_componentStats.Show<ComponentCard>(Game.CardManager.GetComponentCard(guid, cardLevel + 1), m_data.m_component, false);
		}

		// Begin must run after the stats are shown, because it reads each stat's DidChange to
		// decide which ones to animate.
		Begin();
	}

	void Begin()
	{
		m_didFinishAnimatingStats = false;
		m_tapTimer = 0;
		m_animator.ResetTrigger("Start");
		m_animator.ResetTrigger("Skip");
		m_animator.ResetTrigger("Finish");
		m_animator.SetBool("StatsAnimating", false);

		m_statsToAnimate.Clear();
		for (int i = 0; i < m_allStats.Length; i++)
		{
			m_allStatsAnimators[i].ResetTrigger("Skip");
			m_allStatsAnimators[i].SetBool("On", false);

			// only add to our to-be animated stats if this stat will change
			if (m_allStats[i].DidChange)
			{
			m_statsToAnimate.Add(m_allStatsAnimators[i]);
			}
		}
	}


	public override void OnHasTransitionedIn()
	{
		base.OnHasTransitionedIn();
		m_animator.SetTrigger("Start");
	}
	public override void OnWillTransitionOut()
	{
		base.OnWillTransitionOut();
		m_animator.SetTrigger(k_transitionOut);
	}

	#endregion

	void Update()
	{
		// Taps are ignored until m_tapTimer, reset by Begin, passes 0.3 seconds.
		if (m_tapTimer <= 0.3f)
		{
			m_tapTimer += Time.deltaTime;
		}
		else if (Input.GetMouseButtonDown(0))
		{
			if(m_didFinishAnimatingStats)
			{
				Finish();
			}
			else
			{
				Skip();
			}
		}
	}

	public void AnimateStatBars()
	{
		m_animator.SetBool("StatsAnimating", true);
		StartCoroutine(AnimateStatBarsCoroutine());
	}

	IEnumerator AnimateStatBarsCoroutine()
	{
		for (int i = 0; i < m_statsToAnimate.Count; i++)
		{
			m_statsToAnimate[i].SetBool("On", true);
			// Stats light up 0.3 seconds apart, then a 1.5 second hold ends the sequence. With
			// four changed stats this takes 4 * 0.3 + 1.5 = 2.7 seconds.
			yield return new WaitForSeconds(0.3f);
		}
		yield return new WaitForSeconds(1.5f);
		m_animator.SetBool("StatsAnimating", false);
		m_didFinishAnimatingStats = true;
	}

	void Finish()
	{
		m_animator.SetTrigger("Finish");
	}
	public void AnimationFinish()
	{
		ZalnoviaScreenManager.ClosePopup(PopupNames.LevelUpPopup);
	}
	void Skip()
	{
		// Marks the sequence as done so the next tap calls Finish, and sends every changed stat
		// straight to its end state.
		m_didFinishAnimatingStats = true;
		m_animator.SetTrigger("Skip");
		m_animator.SetBool("StatsAnimating", false);
		StopAllCoroutines();

		foreach (ZalnoviaAnimatedUI animator in m_statsToAnimate)
		{
			animator.SetBool("On", true);
			animator.SetTrigger("Skip");
		}

	}
}
