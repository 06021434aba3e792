/*
 * Keeps text labels in step with the current track. The base class subscribes to the track-set
 * event in Start, refreshes at once if track data already exists, and disposes the subscription on
 * destroy. Each subclass writes one track field into whichever text components are on the same
 * object.
 */
using TMPro;
using UnityEngine;

public abstract class TrackInfoBase : MonoBehaviour
{
	RouterSubscription m_eventSubscriber;
	protected abstract void UpdateTrackInfo();
	
	void Start()
	{
		m_eventSubscriber = EventRouter.Global.Subscribe(UpdateTrackInfo, F1EventCode.TrackSet);
		
		// Without this call, a label created after the track was set would stay unfilled until the
		// next track change.
		if (RaceManager.TrackData != null)
		{
			UpdateTrackInfo();
		}
	}

	void OnDestroy()
	{
		// The null check covers an object destroyed before Start ran.
		if (m_eventSubscriber == null)
		{
			return;
		}
		
		m_eventSubscriber.Dispose();
		m_eventSubscriber = null;
	}
}

public class TrackInfoCircuitName : TrackInfoBase
{
	ZalnoviaText m_name;
	ZalnoviaTextPro m_namePro;
	
	/// <summary>
	/// Components are looked up on the first update and cached. When both kinds exist, both are
	/// written.
	/// </summary>
	protected override void UpdateTrackInfo()
	{
		if(m_name == null) {
			m_name = GetComponent<ZalnoviaText>();
		}
		if (m_namePro == null) {
			m_namePro = GetComponent<ZalnoviaTextPro>();
		}
		
		if(m_name != null) {
			m_name.text = RaceManager.TrackData.GrandPrixName;	
		}
		if (m_namePro != null) {
			m_namePro.text = RaceManager.TrackData.GrandPrixName;
		}
	}
}

public class TrackInfoCountryName : TrackInfoBase
{
	ZalnoviaText m_name;
	ZalnoviaTextPro m_namePro;
	
	/// <summary>
	/// Works like the circuit-name label but shows the country display name.
	/// </summary>
	protected override void UpdateTrackInfo()
	{
		if(m_name == null) {
			m_name = GetComponent<ZalnoviaText>();
		}
		if (m_namePro == null) {
			m_namePro = GetComponent<ZalnoviaTextPro>();
		}
		
		if(m_name != null) {
			m_name.text = RaceManager.TrackData.CountryDisplayName;	
		}
		if (m_namePro != null) {
			m_namePro.text = RaceManager.TrackData.CountryDisplayName;
		}
	}
}
