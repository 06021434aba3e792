/*
 * Before the screen transitions in, fills two portraits with the player's loadout drivers. Each
 * portrait gets a rarity frame, an icon sprite loaded from Resources by path, and the driver's
 * name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIFTUEAutoQualifyIntro : ZalnoviaScreenBase
{
    [Serializable]
    public class DriverPortrait
    {
        [SerializeField]
        ZalnoviaImage m_frame;
        [SerializeField]
        ZalnoviaImage m_image;
        [SerializeField]
        ZalnoviaText m_name;

        public void SetDriver(DriverCard driver)
        {
            m_frame.sprite = Game.Palette.CardRarityImage(driver.Rarity, false);
            m_image.sprite = Resources.Load<Sprite>(driver.Icon);
            m_name.text = driver.Name;
        }
    }

    [Header("FTUE Auto Qualify Intro")]
    [SerializeField]
    DriverPortrait m_driver0;
    [SerializeField]
    DriverPortrait m_driver1;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // Driver1 fills m_driver0 and Driver2 fills m_driver1.
        var loadout = Game.SeriesList.GetPlayerLoadout();

        m_driver0.SetDriver(loadout.Driver1);
        m_driver1.SetDriver(loadout.Driver2);
    }
}
