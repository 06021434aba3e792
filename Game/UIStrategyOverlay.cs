/*
 * Lets the player edit the selected driver's driving style and pit plan, sending nothing until
 * confirmed. RefreshContent copies the car's state into three pending fields and sets the toggle
 * groups to match. The public Set methods change only those fields. ClickConfirm sends both
 * commands and returns to the race screen, while ClickCancel returns without sending.
 */
using System;
using UnityEngine;

public class UIStrategyOverlay : ZalnoviaScreenBase
{
	[SerializeField]
	private ZalnoviaToggle[] m_drivingStyleToggles;
	
	[SerializeField]
	private ZalnoviaToggle[] m_teamOrderToggles;
	
	[SerializeField]
	private ZalnoviaToggle[] m_pitModeToggles;
	
	[SerializeField]
	private ZalnoviaToggle[] m_tyreToggles;
	
	[SerializeField]
	private GameObject[] m_tyreInfo;
	
	[SerializeField]
	private DriverWidget m_driverWidget;

	private QuaroLia.ETyreType tyreType;
	private QuaroLia.EDrivingStyle drivingStyle;
	private bool pitStatus;

	private ClientCar car;

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);
		car = RaceManager.GetSelectedCar();
		pitStatus = car.PittingThisLap;
		drivingStyle = car.DrivingStyle;
		// When a stop is already planned for this lap, the planned tyres are shown instead of the
		// fitted ones.
		tyreType = car.PittingThisLap ? car.NextPitTyres : car.CurrentTyres;
		
		m_driverWidget.SetDriverIndex(RaceManager.SelectedDriver);
		toggleTyreOptions(pitStatus);

		// The toggle order is Maximum, Medium, Minimum; any other style throws.
		m_drivingStyleToggles[0].group.SetAllTogglesOff();
		switch (drivingStyle)
		{
			case QuaroLia.EDrivingStyle.Maximum:
				m_drivingStyleToggles[0].isOn = true;
				break;
			case QuaroLia.EDrivingStyle.Medium:
				m_drivingStyleToggles[1].isOn = true;
				break;
			case QuaroLia.EDrivingStyle.Minimum:
				m_drivingStyleToggles[2].isOn = true;
				break;
			default:
				throw new System.ArgumentOutOfRangeException();
		}
		
		m_pitModeToggles[0].group.SetAllTogglesOff();
		// Pit toggle 1 means pit this lap, and toggle 0 means stay out.
		if (pitStatus)
		{
			m_pitModeToggles[1].isOn = true;
		}
		else
		{
			m_pitModeToggles[0].isOn = true;
		}
	}

	public void SetDrivingStyle(int style)
	{
		// The int is narrowed to a byte first, so 256 becomes 0.
		drivingStyle = (QuaroLia.EDrivingStyle)(byte)style;
	}

	public void SetTyres(int tyres)
	{
		tyreType = (QuaroLia.ETyreType)(byte)tyres;
	}

	public void SetPitStatus(bool pit)
	{
		pitStatus = pit;
		// Showing or hiding the tyre options also reselects the toggle for the pending tyre type.
		toggleTyreOptions(pitStatus);
	}

	/// <summary>
	/// Shows or hides the tyre toggles and tyre info through their parent objects, then selects
	/// Soft, Medium or Hard as toggle 0, 1 or 2. Super_Soft leaves no toggle selected, and any
	/// other type throws.
	/// </summary>
	void toggleTyreOptions(bool enable)
	{
		m_tyreToggles[0].transform.parent.gameObject.SetActive(enable);
		m_tyreInfo[0].transform.parent.gameObject.SetActive(enable);
		Debug.Log(tyreType + " should now be highlighted");
		m_tyreToggles[0].group.SetAllTogglesOff();
		switch (tyreType)
		{
			case QuaroLia.ETyreType.Super_Soft:
				break;
			case QuaroLia.ETyreType.Soft:
				m_tyreToggles[0].isOn = true;
				break;
			case QuaroLia.ETyreType.Medium:
				m_tyreToggles[1].isOn = true;
				break;
			case QuaroLia.ETyreType.Hard:
				m_tyreToggles[2].isOn = true;
				break;
			default:
				throw new System.ArgumentOutOfRangeException();
		}
	}

	public void ClickConfirm()
	{
		// Staying out sends no tyres (ETyreType.None), which cancels a planned stop.
		Game.Race.CmdSetDrivingStyle(RaceManager.SelectedDriver, drivingStyle);
		Game.Race.CmdSetPitState(RaceManager.SelectedDriver, pitStatus ? tyreType : QuaroLia.ETyreType.None);
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
	}

	public void ClickCancel()
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
	}
}
