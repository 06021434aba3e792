/*
 * Shows one row of the live race standings: the car at rank index+1, with its name, tyres, pit
 * stops, team stripe and image, highlights and a time column. Update calls refresh every frame
 * with the current Index, so the row follows position changes during the race. Only the race and
 * practice race modes fill the row; any other mode, or a rank with no car, resets the fields to
 * dashes.
 */
using UnityEngine;
using UnityEngine.UI;
using LocKeys = LocalisationKeys;

public class UILiveRankingItem : F1ScrollRectItem
{
    [SerializeField] private PlayerProfile m_player = null; 
    [SerializeField] private PlayerProfile m_rival = null;                               
    [SerializeField] private ZalnoviaText m_positionLabel = null;
    [SerializeField] private ZalnoviaText m_nameLabel = null;
    [SerializeField] private UITyreIcon m_tyreIcon = null;
    [SerializeField] private ZalnoviaText m_stopsLabel = null;
    [SerializeField] private ZalnoviaText m_timeLabel = null;
    [SerializeField] private ZalnoviaImage m_teamStripe = null;
    [SerializeField] private ZalnoviaImage m_teamImage = null;
    [SerializeField] private ZalnoviaAnimatedUI m_animator = null;

	private void Update() 
	{
		refresh(Index);
	}

    public override bool SetIndex(int index)
    {
        base.SetIndex(index);

        // SetIndex only refreshes at once when a race manager and a track exist, and it always
        // reports success.
        if (RaceManager.HasInstance && RaceManager.ClientTrack != null)
        {
            refresh(index);
        }
        
        return true;
    }

    private void ResetValues()
    {
        m_nameLabel.text = "-";
        m_tyreIcon.gameObject.SetActive(false);
        m_stopsLabel.text = "-";
        m_timeLabel.text = "-";
        // The team image is hidden through its parent object, the same object refresh shows again.
        m_teamImage.transform.parent.gameObject.SetActive(false);
    }

    public void refresh(int index)
    {
        int position = index + 1;

        switch (Game.RaceMode)
        {
            case QuaroLia.RaceMode.PracticeRace:
            case QuaroLia.RaceMode.Race:
                {
                    var ccar = Game.Race.Cars.GetCarAtRaceRank(position);

                    // The position and the white stripe are set before the car lookup, so an empty
                    // rank still shows its number.
                    m_positionLabel.text = position.ToString();
                    m_teamStripe.color = Color.white;

                    if (ccar == null)
                    {
                        ResetValues();
                        return;
                    }

                    bool isPlayerOrRival = ccar.IsPlayerOrRival;

                    m_nameLabel.text = ccar.DriverNameAbbreviated;
                    m_tyreIcon.TyreType = ccar.CurrentTyres;
                    m_tyreIcon.TyreWear = ccar.TyreCondition;
                    m_stopsLabel.text = ccar.NumPitStops.ToString();
                    m_tyreIcon.gameObject.SetActive(true);
                    m_teamImage.transform.parent.gameObject.SetActive(true);
                    m_teamStripe.color = Game.Palette.TeamColor(ccar);

                    if (isPlayerOrRival)
                    {
                        // Player and rival rows show profile pictures; every other car shows its
                        // team icon.
                        m_teamImage.sprite = ccar.IsLocalPlayer
                            ? m_player.ProfilePic
                            : m_rival.ProfilePic;
                    }
                    else
                    {
                        m_teamImage.sprite = Game.Palette.TeamIcon(ccar.Team);
                    }

                    m_animator.SetBool("PlayerHighlight", ccar.IsLocalPlayer);
                    m_animator.SetBool("RivalHighlight", ccar.IsRival);                    

                    string time;

                    // The first matching case wins: retired, then in the pit lane (only in Race
                    // mode, not practice), then the leader, otherwise the gap, so 1.2 becomes
                    // +1.200.
                    if (ccar.Retired)
                    {
                        time = Game.Localise(LocKeys.HUD_DRIVER_RET);
                    }
                    else if (ccar.InPitLane && Game.RaceMode == QuaroLia.RaceMode.Race)
                    {
                        time = Game.Localise(LocKeys.HUD_DRIVER_PIT);
                    }
                    else if (ccar.RaceRank == 1)
                    {
                        time = Game.Localise(LocKeys.HUD_DRIVER_LEADER);
                    }
                    else
                    {
                        time = ccar.GapTime.ToString("+0.000");
                    }

                    m_timeLabel.text = time;
                }
                break;
            default:
                ResetValues();
                break;
        }
    }
}
