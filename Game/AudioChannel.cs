/*
 * Plays one-shot sounds through a fixed pool of child AudioSources gathered in Start, so Start
 * must run before any play or stop call. PlayOneShotSound asks FindFreeSlot for a slot, and PlayAt
 * then records the start time and plays the clip at once. If the resource has no clip yet, PlayAt
 * locks the slot and waits for the resource's ready callback. The three arrays run in parallel by
 * slot index, and a locked slot counts as busy until DelayedPlayCallback or StopAllSounds clears
 * it.
 */
using UnityEngine;

public class AudioChannel : MonoBehaviour
{
	enum ChannelOverflowHandling
	{
		None,
		KillOldest,
		KillYoungest
	}

	AudioSource[] m_audioSources;
	float[] m_audioStartTimes;
	bool[] m_isLocked;

	[SerializeField]
	ChannelOverflowHandling m_overflowHandling = ChannelOverflowHandling.KillOldest;

	void Start()
	{
		m_audioSources = GetComponentsInChildren<AudioSource>();
		m_audioStartTimes = new float[m_audioSources.Length];
		m_isLocked = new bool[m_audioSources.Length];

		for( int i=0; i<m_isLocked.Length; i++ )
		{
			m_isLocked[i] = false;
		}
	}
	
	public void PlayOneShotSound( AudioResource audioResource, float volume = 1.0f, float pitch = 1.0f ) 
	{
		int index = FindFreeSlot();
		if( index >= 0 )
		{
			PlayAt( audioResource, index, volume );
		}
	}
	
	public void StopAllSounds()
	{
		for(int i=0; i<m_audioSources.Length; i++)
		{
			m_audioSources[i].Stop();
			m_isLocked[i] = false;
		}
	}

	int FindFreeSlot()
	{
		int index = -1;
		float oldestValue = float.MaxValue;
		float youngestValue = float.MinValue;
		int oldestIndex = -1;
		int youngestIndex = -1;

		for (int i = 0; i < m_audioSources.Length; i++)
		{
			// A slot is free only when its source is idle and no delayed clip is pending, and the
			// first such slot wins.
			if (!m_audioSources[i].isPlaying && !m_isLocked[i])
			{
				index = i;
				break;
			}

			if( m_audioStartTimes[i] < oldestValue)
			{
				oldestValue = m_audioStartTimes[i];
				oldestIndex = i;
			}

			if (m_audioStartTimes[i] > youngestValue)
			{
				youngestValue = m_audioStartTimes[i];
				youngestIndex = i;
			}
		}

		// With every slot busy, None leaves index at -1 and the sound is dropped. The other modes
		// reuse the earliest or latest start: with starts 2.0, 5.0 and 3.5, KillOldest picks slot
		// 0 and KillYoungest picks slot 1.
		if( index < 0 )
		{
			switch (m_overflowHandling)
			{
				case ChannelOverflowHandling.KillOldest:
					index = oldestIndex;
					break;

				case ChannelOverflowHandling.KillYoungest:
					index = youngestIndex;
					break;
			}
		}

		return index;
	}
	
	void PlayAt( AudioResource audioResource, int index, float volume) 
	{
		AudioClip clip = audioResource.Clip;

		m_audioSources[index].volume = volume;
		m_audioStartTimes[index] = Time.unscaledTime;
		if( clip != null)
		{
			m_audioSources[index].clip = clip;
			m_audioSources[index].Play();
		}
		else
		{
			m_isLocked[index] = true;
			audioResource.NotifyWhenReady(DelayedPlayCallback, index);
		}
	}

	void DelayedPlayCallback(AudioClip audioClip, int index)
	{
		// StopAllSounds clears the lock, so a clip that arrives after a stop is not played.
		if(m_isLocked[index])
		{
			m_audioSources[index].clip = audioClip;
			m_isLocked[index] = false;
			m_audioSources[index].Play();
		}
	}
}
