/*
 * Shows the current grand prix name in upper case and its country flag on each refresh, leaving
 * both untouched when no race manager or track data exists.
 */
using System;
using UnityEngine;


public class UITrackInfoOverlay : ZalnoviaScreenBase
{
	//--- Exposed Fields ----------------------------------

	[SerializeField] private ZalnoviaImage m_trackFlag = null;
	[SerializeField] private ZalnoviaText m_trackName = null;

	//--- Methods -----------------------------------------

	public override void RefreshContent( object payload )
	{
		base.RefreshContent( payload );

		if( RaceManager.HasInstance && RaceManager.TrackData != null ) {
			m_trackName.text = RaceManager.TrackData.GrandPrixName.ToUpper();
			m_trackFlag.sprite = RaceManager.TrackData.CountryFlag;
		}
	}
}
