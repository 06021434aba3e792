/*
 * Before the screen transitions in, fills four portraits with the player's two loadout drivers and
 * the rival team's two. Each portrait gets a rarity frame, an icon loaded from Resources, and the
 * driver's name.
 */
using System;
using QuaroLia;
using UnityEngine;
using UnityEngine.UI;

public class UIFTUEAutoQualifyRival : ZalnoviaScreenBase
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

    [Header("FTUE Auto Qualify Rival")]
    [SerializeField]
    DriverPortrait m_playerDriver0;
    [SerializeField]
    DriverPortrait m_playerDriver1;
    [SerializeField]
    DriverPortrait m_rivalDriver0;
    [SerializeField]
    DriverPortrait m_rivalDriver1;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        var playerLoadout = Game.SeriesList.GetPlayerLoadout();

        m_playerDriver0.SetDriver(playerLoadout.Driver1);
        m_playerDriver1.SetDriver(playerLoadout.Driver2);

        // The rival loadout is looked up by team, while the player's comes from its own accessor.
        // On each side, Driver1 and Driver2 fill portraits 0 and 1.
        var rivalLoadout = Game.SeriesList.GetLoadout(Team.RIVAL);

        m_rivalDriver0.SetDriver(rivalLoadout.Driver1);
        m_rivalDriver1.SetDriver(rivalLoadout.Driver2);
    }
}
