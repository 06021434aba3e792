/*
 * Shows one local driver's active boost during a race. Each frame it reads the driver's car,
 * toggles the HasBoost flag, and on first sight of a boost fills in the name, icon and percentage
 * effect rows. It then keeps the remaining-uses count current and plays a consume animation
 * whenever that count drops. A race-start event, or an existing race when the object wakes, resets
 * the setup and plays exit animations on every effect row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using QuaroLia;

public class UIRaceBoost : MonoBehaviour 
{
	[SerializeField]
	private int					m_driverIndex;
	[SerializeField]
	private ZalnoviaText			m_boostName;
	[SerializeField]
	private ZalnoviaImage			m_boostIcon;
	[SerializeField]
	private ZalnoviaText			m_boostAmount;
	[SerializeField]
	private ZalnoviaText			m_boostAmountBeforeUse;
	[SerializeField]
	private UIBoostEffect[]		m_boostEffects;

	/// <summary>
	/// Reset to the current count at setup so that the first frame does not trigger a consume
	/// animation.
	/// </summary>
	private int 				previousRemainingUsed = int.MaxValue;
	private bool				m_didSetupBoost;
	private RouterSubscription 	raceStartListener;
	private RouterSubscription 	raceFinishListener;

	private ZalnoviaAnimatedUI		m_animator;

	private void Awake()
	{
		m_animator = GetComponent<ZalnoviaAnimatedUI>();

		raceStartListener = EventRouter.Global.Subscribe(OnRaceStarted,
            MultiplayerEventCode.RaceStarted);

		// Handles a race that is already running before this object wakes, since the start event
		// has already fired.
		if (Game.Race != null)
		{
			OnRaceStarted();
		}
	}

	private void OnDestroy()
	{
		if (raceStartListener != null)
		{
			raceStartListener.Dispose();
			raceStartListener = null;
		}

		if (raceFinishListener != null)
		{
			raceFinishListener.Dispose();
			raceFinishListener = null;
		}
	}

	private void OnRaceStarted()
	{
		m_didSetupBoost = false;

		foreach (var effect in m_boostEffects)
		{
			BoostEffectEnd(effect);
		}
	}

	private void Update()
	{
		if (!ZalnoviaSingleton<Game>.Exists || Game.Race == null)
		{
			return;
		}

		ClientCar playerCar = Game.Race.Cars.GetLocalPlayerCar(m_driverIndex);

		if(playerCar == null)
		{
			return;
		}

		bool hasBoost = playerCar.DoesHaveBoost;
		// Writes the flag only when it changes.
		if(m_animator.GetBool("HasBoost") != hasBoost) {
			m_animator.SetBool("HasBoost", hasBoost);
		}
		if (hasBoost)
		{
			BoostRaceData boostData = playerCar.Boost;

			int remainingUsed = boostData.RemainingUses;

			if (!m_didSetupBoost)
			{
				previousRemainingUsed = remainingUsed;
				InitialBoostSetup(playerCar.BoostGuid);
			}

			

			m_boostAmount.text = remainingUsed.ToString("N0");

			// When the count falls from 3 to 2, the before-use text shows "3", the stored count
			// becomes 2 and BoostConsume fires once.
			if (previousRemainingUsed > remainingUsed)
			{
				m_boostAmountBeforeUse.text = previousRemainingUsed.ToString("N0");
				previousRemainingUsed = remainingUsed;
				m_animator.SetTrigger("BoostConsume");
			}
		}
	}

	private void InitialBoostSetup(string boostGuid)
	{
		CardManager cardMgr = Game.CardManager;
		var boost = cardMgr.GetBoostCard(boostGuid);

		m_boostName.text = boost.LocalisedName;
		m_boostIcon.sprite = Resources.Load<Sprite>(boost.Icon);

		// The same slot rule applies: the number of modifiers must not exceed the number of effect
		// rows.
		var modifiers = boost.Modifiers();
		for (int i = 0; i < modifiers.Length; ++i)
		{
			m_boostEffects[i].SetEffect(modifiers[i], true);
			BoostEffectStart(m_boostEffects[i]);
		}

		m_didSetupBoost = true;
	}

	private void BoostEffectStart(UIBoostEffect boostEffect)
	{
		boostEffect.GetComponent<ZalnoviaAnimatedUI>().SetTrigger("BoostEntry");
	}

	private void BoostEffectEnd(UIBoostEffect boostEffect)
	{
		boostEffect.GetComponent<ZalnoviaAnimatedUI>().SetTrigger("BoostExit");
	}
}
