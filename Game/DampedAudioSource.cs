using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class DampedAudioSource : MonoBehaviour
{
	//Editor properties
	[SerializeField]
	float m_damping = 1f;

	[SerializeField]
	float m_startPitch = 0.9f;

	[SerializeField]
	float m_stopPitch = 1.1f;

	[SerializeField]
	float m_volume = 1f;
	
	//Public properties
	public float Volume
	{
		get { return m_targetVolume; }
		set
		{
			//Only re-calculate if the target has changed
			if (value * m_volume != m_targetVolume)
			{
				m_targetVolume = (value * m_volume);

				enabled = true;

				//Switch on the audio source if necessary
				if (!m_audioSource.enabled)
				{
					m_audioSource.enabled = true;
				}
			}
		}
	}

	public float MinPitch
	{
		get
		{
			return m_startPitch;
		}
		set
		{
			m_startPitch = value;
			if(m_audioSource != null)
				SetPitchFactor(m_pitchFactor);
		}
	}

	public float MaxPitch
	{
		get
		{
			return m_stopPitch;
		}
		set
		{
			m_stopPitch = value;
			if(m_audioSource != null)
				SetPitchFactor(m_pitchFactor);
		}
	}

	public AudioSource AudioSource
	{
		get { return m_audioSource; }
	}

	//Public methods
	public void SetPitchFactor(float x)
	{
		m_pitchFactor = x;
		m_audioSource.pitch = Mathf.Lerp(m_startPitch, m_stopPitch, x);
	}

	//Private state
	AudioSource m_audioSource;
	float m_targetVolume;
	float m_pitchFactor;


	//Mono lifecycle methods
	void Awake()
	{
		m_audioSource = GetComponent<AudioSource>();
		// Stays disabled until Volume is set, so no Update runs before there is a target.
		enabled = false;
	}

	// Update is called once per frame
	void Update()
	{
		float diff = Mathf.Abs(m_audioSource.volume - m_targetVolume);

		// The factor deltaTime / m_damping / diff gives a linear fade of about 1/m_damping volume
		// per second. When diff is 0, the division yields infinity or NaN, and Clamp01 turns it
		// into 1 or 0.
		m_audioSource.volume = Mathf.Lerp(m_audioSource.volume, m_targetVolume, Mathf.Clamp01((Time.deltaTime / m_damping) / diff));		

		//Turn off the update when we have reach the target volume
		if (diff < float.Epsilon)
		{
			enabled = false;
		}

		//Switch of the audio source and it's playback when 0 volume is reached
		if (m_audioSource.isPlaying)
		{
			if (m_audioSource.volume < float.Epsilon)
			{
				// Disabling and pausing at zero keeps the playback position; setting Volume
				// re-enables the source, and Play is called once the volume rises above zero.
				m_audioSource.enabled = false;
				m_audioSource.Pause();
			}
		}
		else
		{
			//Turn on audio when volume is required
			if (m_audioSource.volume > 0f)
			{
				m_audioSource.Play();
			}
		}
	}
}
