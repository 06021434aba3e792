/*
 * Binds five on-track indicators when the screen transitions in: the two local player cars, the
 * two rival cars and the safety car. No later rebinding happens here, so each indicator keeps the
 * car it got at transition in.
 */
using UnityEngine;

public class UIRaceHUDDriverIndicatorsOverlay : ZalnoviaScreenBase
{
    [SerializeField]
    [Header("In-Race Indicators")]
    private UIDriverIndicator m_driver1Indicator;

    [SerializeField]
    private UIDriverIndicator m_driver2Indicator;

    [SerializeField]
    private UIDriverIndicator m_rival1Indicator;

    [SerializeField]
    private UIDriverIndicator m_rival2Indicator;

    [SerializeField]
    private UIDriverIndicator m_safetyCarIndicator;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        m_driver1Indicator.SetCarToFollow(Game.Race.Cars.GetLocalPlayerCar(0));
        m_driver2Indicator.SetCarToFollow(Game.Race.Cars.GetLocalPlayerCar(1));
        m_rival1Indicator.SetCarToFollow(Game.Race.Cars.GetRivalCar(0));
        m_rival2Indicator.SetCarToFollow(Game.Race.Cars.GetRivalCar(1));
        m_safetyCarIndicator.SetCarToFollow(Game.Race.Cars.GetSafetyCar());
    }
}
