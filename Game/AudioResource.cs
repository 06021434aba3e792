/// <summary>
/// Describes one sound entry set up through serialized fields, and loads its clip on demand through
/// an asynchronous resource coroutine run on the audio manager. Init must come before Load, because
/// Load starts the coroutine on the stored manager. Code waiting for the clip registers with
/// NotifyWhenReady, and each callback receives the clip plus the channel index it supplied once
/// loading finishes.
/// </summary>
[System.Serializable]
public class AudioResource {
	[UnityEngine.SerializeField]string m_soundID;
	[UnityEngine.SerializeField]string[] m_resourceNames;
	[UnityEngine.SerializeField]bool m_prewarm;
	[UnityEngine.SerializeField]int m_channel;
	[UnityEngine.SerializeField]float m_volume =1.0f;
	[UnityEngine.SerializeField]float m_pitch =1.0f;

	UnityEngine.AudioClip m_audioClip;
	bool m_isLoaded;
	ZalnoviaAudioManager m_audioManager;
	/// <summary>
	/// Parallel to m_channelIndicies: the index at position i belongs to the callback at position
	/// i.
	/// </summary>
	System.Collections.Generic.List<System.Action<UnityEngine.AudioClip, int>> m_callbacks = new System.Collections.Generic.List<System.Action<UnityEngine.AudioClip, int>>();
	System.Collections.Generic.List<int> m_channelIndicies = new System.Collections.Generic.List<int>();

	public string Name { get { return m_soundID; }}
	public string RandomSFXResourceName{get { 
		 if (m_resourceNames.Length==0) return null;
		 if (m_resourceNames.Length==1) return m_resourceNames[0];
		 // The integer Range excludes its maximum, so three names give an index from 0 to 2.
		 int rand = UnityEngine.Random.Range(0,m_resourceNames.Length);
			return m_resourceNames[rand];
		}
	}
	public string[] AllSFXResourceNames{get { 
			return m_resourceNames;
		}
	}
	public int Channel { get { return m_channel; }}
	public float Volume{ get { return m_volume; }}
	public float Pitch{ get { return m_pitch; }}
	/// <summary>
	/// Starts a load if needed, but may still return null while that load is pending.
	/// </summary>
	public UnityEngine.AudioClip Clip {get{ if (!m_isLoaded) Load(); return m_audioClip;}}

	public void Init(ZalnoviaAudioManager audioManager) {
		m_audioManager = audioManager;
		if (m_prewarm)
			Load();
	}

	public void Load(){
		if (!m_isLoaded){
			// One name is picked per load, so the same clip is reused until Unload.
			var sfx = RandomSFXResourceName;
			// Set before the load finishes, so repeated calls start no second coroutine; a load
			// that finds no clip leaves this set until Unload.
			m_isLoaded = true;
			m_audioManager.StartCoroutine(ResourceManager.LoadResourceAsync<UnityEngine.AudioClip>(sfx, false, (clip) => {
					if(clip!=null)
						OnResourceLoaded(clip);
					else
						UnityEngine.Debug.LogWarning("Unable to find audio clip: " + sfx);
			}));
		}
	}

	void OnResourceLoaded(UnityEngine.AudioClip audioClip) {
		m_audioClip = audioClip;
		if (m_audioClip == null) {
			m_callbacks.Clear();
			m_channelIndicies.Clear();
		}
		else if(m_callbacks.Count > 0) {
			for(int i = 0; i < m_callbacks.Count; i++) {
				m_callbacks[i].Invoke(audioClip, m_channelIndicies[i]);
			}
			m_callbacks.Clear();
			m_channelIndicies.Clear();
		}
	}

	/// <summary>
	/// Queued callbacks and channel indices are kept.
	/// </summary>
	public void Unload() {
		m_isLoaded = false;
		m_audioClip = null;
	}

	public void NotifyWhenReady(System.Action<UnityEngine.AudioClip, int> callback, int index) {
		m_callbacks.Add(callback);
		m_channelIndicies.Add(index);
	}

}
