using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Security.Cryptography;

using UnityEngine;
using System.IO;

using FullSerializer;


/// <summary>
/// A manager for loading/saving game saves via a serialization. Soon to be ZalnoviaSave. 
/// </summary>
/// <remarks>
/// JSON saving is now preferred as we no longer attempt to read/serialize private fields.
/// </remarks>
public class ZalnoviaSaveManager<T> : MonoBehaviour 
	where T : ZalnoviaSaveRoot, new()
{	
	//==============================================================================================
	/* CONSTANTS */

	private const int k_saltSize = 8;
	private const int k_saltIterations = 1000;

	//==============================================================================================
	/* DECLARATIONS */

	/// <summary>
	/// An event to notify subscribers that a LoadLocalAsync() request has completed.
	/// </summary>
	public static event Action<bool> AsyncLoadComplete;

	/// <summary>
	/// An event to notify subscribers that a SaveLocalAsync() request has completed.
	/// </summary>
	public static event Action<bool> AsyncSaveComplete;

    /// <summary>
    /// Notifies subscribers of the completion of a cloud data read.
    /// </summary>
    /// <param name="1">Success or failure.</param>
    /// <param name="2">Local save wins. Download of cloud save can be skipped.</param>
    public static event Action<bool, bool> CloudLoadComplete;

	/// <summary>
	/// Notifies subscribers of the completion of a cloud data write.
	/// </summary>
	public static event Action<bool> CloudSaveComplete;

	/// <summary>
	/// Notifies subscribers that a cloud conflict resolution is neccessary.
	/// </summary>
	public static event Action<T, T> CloudConflict;


	//==============================================================================================
	/* PUBLIC/STATIC */

	/// <summary>
	///	Indicates whether the save data should be encrypted for access security.
	/// </summary>
	public static bool UseSecureData = false;

	/// <summary>
	///	Indicates whether the save data should contain a hash for integrity checks.
	/// </summary>
	public static bool UseHashing = false;

	/// <summary>
	/// Folder the local save files are written to.
	/// </summary>
	public static string LocalSavePath;

	//==============================================================================================

	/// <summary>
	/// Gets the current save container. Returns null if the save has not been loaded.
	/// </summary>
	public static T Current { get { return ms_instance.m_current as T; } }
	
	/// <summary>
	///	Indicates whether the save manager instance has been created.
	/// </summary>
	public static bool HasInstance { get { return ms_instance != null; } }
	
	/// <summary>
	/// Indicates the type of serializer to use when we save down.
	/// 
	/// NOTE: This must be kept consistent, or will likely lead to save deserialize
	/// issues where the loading code doesn't match what we want to load.
	/// </summary>
	public static SerializerType SerializerFormat { get { return ms_instance.m_serializerType; } set { ms_instance.m_serializerType = value; } }

	public static byte[] EncryptionIV { get { return ms_instance.m_enc.IV; } set { ms_instance.m_enc.IV = value; } }

	/// <summary>
	/// The key used for encrypting the save data, regardless of whether salting is in use.
	/// 
	/// NOTE: Save data will be non-viable if the key changes without first resetting the
	/// salt and regenerating the file/save..
	/// </summary>
	public static byte[] EncryptionKey 
	{ 
		// Returns the live array, so a caller that edits it changes the key used for the next save
		// or load.
		get { return ms_instance.m_encKey; }
		// Copies into the existing buffer instead of replacing it, so the key length stays KeySize
		// / 8 bytes. A shorter value throws, and extra bytes beyond that length are ignored.
		set { Array.Copy(value, ms_instance.m_encKey, ms_instance.m_encKey.Length);}
	}

	//==============================================================================================
	/* METHODS */

	/// <summary>
	/// Logging with custom define + debug flag to build out when we dont need logging.
	/// </summary>
	/// <param name="message">Playback message.</param>
	[System.Diagnostics.Conditional("HUTCHSAVE_LOGGING")]
	private static void Log(string message)
	{
		Debug.Log("ZalnoviaSave: " + message);
	}
	//--------------------------------------------------------------------------
	/// <summary>
	/// Object creator for ZalnoviaSave.
	/// ZalnoviaSave is created as an object in the scene, by extending from this class we 
	/// gain the ability to use this template singleton, and let ZalnoviaSave work internally.
	/// </summary>
	/// <typeparam name="U">A class extending ZalnoviaSave which also extends SaveRoot.</typeparam>
	public static void Create<U>() where U : ZalnoviaSaveManager<T>
	{
		// The manager lives on its own GameObject that survives scene loads, so one instance keeps
		// serving every scene.
		GameObject saveManager = new GameObject("SaveManager");
		DontDestroyOnLoad(saveManager);
		U manager = saveManager.AddComponent<U>();
		// Init must run before any static accessor is used, because they all go through
		// ms_instance.
		manager.Init();
	}

	/// <summary>
	/// Initialisation for creation of ZalnoviaSave singleton.
	/// </summary>
	private void Init()
	{
		// Assigned first so the static accessors work from here on. A second Create replaces the
		// earlier instance.
		ms_instance = this;
		
		m_current = null;
		// The member layout is reflected once here and reused for every dictionary save and load.
		m_typeData = CacheTypeData(typeof(T));
		m_currentDict = new Dictionary<string,object>(m_typeData.m_members.Count);
		
		m_localBinary = new MemoryStream();
		m_localName = string.Empty;

		// Create the base key/encryption algorithm
		m_encKey = new byte[m_enc.KeySize / 8];
		m_asyncInProgress = false;

		// NOTE: We cannot use the data path on WebGL in this way as it completely borks
		// loading user data... it seems that we COULD use something like Application.temporaryCachePath
		// or even persistentDataPath, but these are non-writable on some platforms, so need to not use them
		// on the restricted platforms, ie. WebGL...
		LocalSavePath = Application.persistentDataPath;
	}

	/// <summary>
	/// Destroyed by destruction of container, perform a save-on-quit.
	/// </summary>
	private void OnDestroy()
	{
		// The save runs on teardown as well, and it does nothing while no profile is loaded.
		SaveLocal();
	}

	/// <summary>
	/// Performs a save operation when the app is paused... which seems to happen
	/// on all platforms... including WebGL on pages when it is hidden or iconized.
	/// </summary>
	/// <param name="pauseStatus"></param>
	private void OnApplicationPause(bool pauseStatus)
	{
		// Returning from paused state, we should not save
		if(!pauseStatus)
		{
			// Only the transition into pause saves. Resuming would otherwise write the same data
			// again.
			return;
		}
		SaveLocal();
	}

	//--------------------------------------------------------------------------
	
	private readonly RijndaelManaged m_enc = new RijndaelManaged();

	private T m_current;
	private SaveTypeData m_typeData;
	private Dictionary<string, object> m_currentDict = null;

	private SerializerType m_serializerType = SerializerType.Json;

	private byte[] m_encKey;
	private MemoryStream m_localBinary;

	private string m_localName;

	protected static ZalnoviaSaveManager<T> ms_instance;
	private byte[] m_saveHash = null;

	private List<Action> m_actions = new List<Action>();
	private List<Action> m_actionsToProcess = new List<Action>();
	
	private static volatile bool m_asyncInProgress = false;

	/// <summary>
	/// Type/behaviour cache for the type we are using for the save data.
	/// </summary>
	private static SaveTypeData CacheTypeData(Type type)
	{
		SaveTypeData typeData = new SaveTypeData();
		typeData.m_type = type;

		// DeclaredOnly leaves out inherited members, so base class fields are not part of this
		// map.
		PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

		FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

		Dictionary<string, SaveMemberData> members = new Dictionary<string, SaveMemberData>(properties.Length + fields.Length);

		for (int i = 0; i < properties.Length; i++)
		{
			// Properties are added before fields. A field with the same name as a property, or a
			// renamed member whose old name is already taken, makes Add throw.
			ProcessMember(properties[i], members);
		}

		for (int i = 0; i < fields.Length; i++)
		{
			ProcessMember(fields[i], members);
		}

		typeData.m_members = members;
		return typeData;
	}

	/// <summary>
	/// Process the save member data.
	/// </summary>
	private static void ProcessMember(MemberInfo member, Dictionary<string, SaveMemberData> members)
	{
		object[] attributes = member.GetCustomAttributes(false);

		string prevName = null;
		int flags = 0;
		SaveTypeData memberType = null;

		for (int i = 0; i < attributes.Length; i++)
		{
			Type attribType = attributes[i].GetType();
			if (attribType == typeof(DeletedAttribute))
			{
				flags |= (int)SaveMemberData.Flags.Deleted;
			}
			else if (attribType == typeof(RenamedAttribute))
			{
				prevName = ((RenamedAttribute)attributes[i]).OldName;
			}
			else if (attribType == typeof(NonSerializedAttribute))
			{
				flags |= (int)SaveMemberData.Flags.NonSerialized;
			}
		}

		Type memberValueType = member.GetMemberType();
		// Nested ZalnoviaSave members are reflected recursively so they serialize as child
		// dictionaries.
		if (typeof(ZalnoviaSave).IsAssignableFrom(memberValueType))
		{
			memberType = CacheTypeData(memberValueType);
		}
		SaveMemberData memberData = new SaveMemberData(member, prevName, flags, memberType);

		members.Add(member.Name, memberData);
		if (prevName != null)
		{
			// The old name is registered as an alias pointing at the same data. Old save keys then
			// still load into the member.
			members.Add(prevName, memberData);
		}
	}

	/// <summary>
	/// On frame update, handle any action execution.
	/// </summary>
	private void Update()
	{
		// Use two queues so we don't lock things while processing is happening
		// Exchange the queues then process the old queue
		lock (m_actions)
		{
			// Actions are moved out under the lock and run after it is released. Callbacks can
			// then queue new actions without deadlocking, and those run on the next frame.
			m_actionsToProcess.AddRange(m_actions);
			m_actions.Clear();
		}

		foreach (Action action in m_actionsToProcess)
		{
			if (action != null)
			{
				action();
			}
		}
		m_actionsToProcess.Clear();
	}
	
	//--------------------------------------------------------------------------
	
	class SaveTypeData
	{
		public Type m_type;
		public Dictionary<string, SaveMemberData> m_members;
	}

	class SaveMemberData
	{
		public enum Flags
		{
			Deleted = 1,
			NonSerialized = 2
		}

		//--------------------------------------------------------------------------

		public bool IsNonSerialized { get { return (m_flags & (int)Flags.NonSerialized) != 0; } }
		public bool IsDeleted { get { return (m_flags & (int)Flags.Deleted) != 0; } }
		public bool IsRenamed { get { return m_prevName != null; } }
		public bool IsSaveType { get { return m_memberType != null; } }

		//--------------------------------------------------------------------------

		public MemberInfo m_member;
		public string m_prevName;
		public int m_flags;
		public SaveTypeData m_memberType;

		//--------------------------------------------------------------------------

		public SaveMemberData(MemberInfo member, string prevName = null, int flags = 0, SaveTypeData memberType = null)
		{
			m_member = member;
			m_prevName = prevName;
			m_flags = flags;
			m_memberType = memberType;
		}
	}
	
	//--------------------------------------------------------------------------
	
	private static IDictionary<string, object> SerializeToDictionary(IDictionary<string, object> d, object obj, SaveTypeData typeData)
	{
		foreach (KeyValuePair<string, SaveMemberData> pair in typeData.m_members)
		{
			SaveMemberData memberData = pair.Value;
			// Alias entries are skipped, so a renamed member is written only under its new name.
			if (memberData.IsDeleted || memberData.IsNonSerialized || (memberData.IsRenamed && memberData.m_prevName == pair.Key))
			{
				continue;
			}

			object memberValue = null;
			if (memberData.m_member.MemberType == MemberTypes.Property)
			{
				memberValue = ((PropertyInfo)memberData.m_member).GetValue(obj, null);
			}
			else
			{
				memberValue = ((FieldInfo)memberData.m_member).GetValue(obj);
			}

			if (memberData.IsSaveType)
			{
				object existingChild = null;
				Dictionary<string, object> child = null;
				if (d.TryGetValue(pair.Key, out existingChild))
				{
					child = (Dictionary<string, object>)existingChild;
				}
				else
				{
					// The child dictionary is reused between saves, so the same dictionary
					// instance is stored under the key.
					d[pair.Key] = child = new Dictionary<string, object>();
				}
				memberValue = SerializeToDictionary(child, memberValue, memberData.m_memberType);
			}
				
			d[pair.Key] = memberValue;
		}
		
		if (typeof(ZalnoviaSave).IsAssignableFrom(obj.GetType()))
		{
			ZalnoviaSave save = (ZalnoviaSave)obj;

			if(save.m_extras != null)
			{
				foreach(KeyValuePair<string, object> pair in save.m_extras)
				{
					// Unknown keys kept from an earlier load are written back out, so data from
					// other members survives a round trip. These entries can overwrite a member
					// with the same key.
					d[pair.Key] = pair.Value;
				}
			}
		}
		return d;
	}
	//--------------------------------------------------------------------------
	
	private static object DeserializeFromDictionary(IDictionary<string, object> d, object obj, SaveTypeData typeData)
	{
		foreach (KeyValuePair<string, object> pair in d)
		{
			SaveMemberData memberData = null;
			// A key matches either a current member name or a renamed alias.
			if (typeData.m_members.TryGetValue(pair.Key, out memberData))
			{
				object memberValue = pair.Value;
				if (memberData.IsSaveType)
				{
					object save = Activator.CreateInstance(memberData.m_memberType.m_type);
					memberValue = DeserializeFromDictionary((Dictionary<string, object>)memberValue, save, memberData.m_memberType);
				}

				if (memberData.m_member.MemberType == MemberTypes.Property)
				{
					((PropertyInfo)memberData.m_member).SetValue(obj, memberValue, null);
				}
				else
				{
					((FieldInfo)memberData.m_member).SetValue(obj, memberValue);
				}
			}
			else
			{
				// Keys that match no member are kept in m_extras. The cast assumes obj is a
				// ZalnoviaSave.
				ZalnoviaSave ownerSave = (ZalnoviaSave)obj;

				if(ownerSave.m_extras != null)
				{
					ownerSave.m_extras[pair.Key] = pair.Value;
				}
			}
		}
		
		return obj;
	}
	
	//--------------------------------------------------------------------------
	
	private void Serialize()
	{
        SerializeToDictionary(m_currentDict, m_current, m_typeData);
	}
	//--------------------------------------------------------------------------
	
	private void SaveEncrypted(FileStream file, byte[] salt)
	{
		Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(m_encKey, salt, k_saltIterations);
		// The AES key is derived from the base key and the per-file salt, 1000 iterations. The
		// same salt must be read back on load to get the same key.
		m_enc.Key = rfc.GetBytes(m_encKey.Length);

		// Write the salt and data to the file
		file.Write(salt, 0, salt.Length);

		ICryptoTransform transform = m_enc.CreateEncryptor();
		using (CryptoStream stream = new CryptoStream(file, transform, CryptoStreamMode.Write))
		{
			m_localBinary.WriteTo(stream);

			// We are assuming that the stream is longer than the payload, so flush the remainder
			stream.FlushFinalBlock();
		}
	}
	
	//--------------------------------------------------------------------------

	private void LoadEncrypted(FileStream file)
	{
		// NOTE: The salt bytes must be read first
		int fileSize = (int)file.Length;

		// Stream setup
		byte[] salt = new byte[k_saltSize];
		// The salt sits at the very start of the file, so it is read before the decrypting stream
		// wraps the rest.
		file.Read(salt, 0, k_saltSize);

		Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(m_encKey, salt, k_saltIterations);
		m_enc.Key = rfc.GetBytes(m_encKey.Length);

		// The buffer only grows. File length is an upper bound on the decrypted size.
		if (m_localBinary.Capacity < fileSize)
		{
			m_localBinary.Capacity = fileSize;
		}

		m_localBinary.Seek(0, SeekOrigin.Begin);

		ICryptoTransform transform = m_enc.CreateDecryptor();
		using (CryptoStream stream = new CryptoStream(file, transform, CryptoStreamMode.Read))
		{
			// Destination
			// NOTE: We are manually copying back since the CryptoStream will return the raw source
			// size, and ignore the intialisation vectors (IVs) in the file stream...
			byte[] bytes = new byte[fileSize];

			// A single Read may return fewer bytes than requested. Only readSize bytes are copied.
			int readSize = stream.Read(bytes, 0, fileSize);
			m_localBinary.Write(bytes, 0, readSize);
		}

		m_localBinary.Seek(0, SeekOrigin.Begin);
	}

	//--------------------------------------------------------------------------

	/// <summary>
	///	Resets the current save user container to a new config setting.
	/// </summary>
	/// <param name="name">The name to initialize the new user to.</param>
	public static void ResetLocal(string name = "user")
	{
		ms_instance.ResetLocalInternal(name);
	}

	/// <summary>
	///	Resets the current save user container to a new config setting.
	/// </summary>
	/// <param name="name">The name to initialize the new user to.</param>
	private void ResetLocalInternal(string name)
	{
		m_current = new T();
		m_localName = name;
	}
	
	/// <summary>
	/// Resets the current save user container to null.
	/// </summary>
	public static void ClearLocal()
	{
		ms_instance.ClearLocalInternal();
	}
	
	/// <summary>
	/// Resets the current save user container to null.
	/// </summary>
	private void ClearLocalInternal()
	{
		m_current = null;
	}

	/// <summary>
	/// Attempts to load the save file into memory.
	/// </summary>
	/// <param name="name">Name of the file: default is "user"</param>
	/// <returns>True if success. False if file could not be loaded.</returns>
	public static bool LoadLocal(string name = "user")
	{
		return ms_instance.LoadLocalInternal(name);
	}
	
	/// <summary>
	/// Attempts to load the save file into memory.
	/// </summary>
	/// <param name="name">Name of the file: default is "user"</param>
	/// <returns>True if success. False if file could not be loaded.</returns>
	private bool LoadLocalInternal(string name)
	{
		// A name like "user" maps to user.dat in LocalSavePath.
		string filePath = Path.Combine(LocalSavePath, name + ".dat");
		try
		{
			FileInfo info = new FileInfo(filePath);

			// Corruption prevention when a power cut is experienced during a save
			// The tactic is to create a temp version of the save, write the temp then copy over actual...
			if (!info.Exists || info.Length == 0)
			{
				if(info.Exists)
				{
					info.Delete();
				}

				// We fail to find a working save file, so try the temp version to see if it wrote properly...
				string tempFilePath = Path.Combine(LocalSavePath, name + "_temp.dat");
				FileInfo tempInfo = new FileInfo(tempFilePath);
				if (tempInfo.Exists && tempInfo.Length > 0)
				{
					// The temp copy only replaces the main file when it holds data.
					tempInfo.MoveTo(filePath);
				}
			}

			// Refresh the file info to see if above code did not work...
			info.Refresh();
			if (!info.Exists)
			{
				return false;
			}
		}
		catch (Exception e)
		{
			// An error here is logged and the load still goes on to try the main file.
			Debug.LogError("ZalnoviaSave: Exception clearing corrupted save or restoring temp save to location " + filePath + ": " + e.Message);
		}

		try
		{
			switch (m_serializerType)
			{
				case SerializerType.Json:
				{
                    try
                    {
                        // Plain Newtonsoft JSON is tried first. The catch falls back to the older
                        // multi-line format.
                        m_current = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(File.ReadAllText(filePath));
                    }
                    catch
                    {
                        // Load a text file with JSON data as well as any additional unencrypted properties (ie hash)
                        string[] jsonSaveData = File.ReadAllLines(filePath);

                        // In the fallback format the JSON payload sits on the second line, index
                        // 1. A file with fewer lines throws and is caught below.
                        fsData data = fsJsonParser.Parse(jsonSaveData[1]);
                        object retVal = null;

                        fsSerializer serializer = new fsSerializer();
                        serializer.TryDeserialize(data, m_currentDict.GetType(), ref retVal).AssertSuccessWithoutWarnings();
                        m_currentDict = (Dictionary<string, object>)retVal;

                        // Convert file data into updates of our object
                        if (m_current == null)
                        {
                            // The existing object is kept so DeserializeFromDictionary only
                            // overwrites keys present in the file.
                            m_current = new T();
                        }
                        DeserializeFromDictionary(m_currentDict, m_current, m_typeData);
                        
                    }
				}
				break;
			}
		}
		catch(Exception e)
		{
			Debug.LogError("ZalnoviaSave: exception loading local save '" + name + "': " + e.Message);
			return false;
		}

		// Also runs on the async path, and LoadThread runs PostLoad a second time on the main
		// thread.
		m_current.PostLoad();
		m_localName = name;

		return true;
	}
	
	/// <summary>
	/// Loads the current save file asynchronously.
	/// 
	/// NOTE: If you are on a platform not capable of thread management, then this
	/// will just load synchronously instead.
	/// </summary>
	/// <param name="name">User container name.</param>
	/// <returns>True if load process is launched, false if there was a failure in operation (and therefore likely we wont be alerted)..</returns>
	public static bool LoadLocalAsync(string name = "user")
	{
		return ms_instance.LoadLocalAsyncInternal(name);
	}
	
	/// <summary>
	/// Loads the current save file asynchronously.
	/// 
	/// NOTE: If you are on a platform not capable of thread management, then this
	/// will just load synchronously instead.
	/// </summary>
	/// <param name="name">User container name.</param>
	/// <returns>True if load process is launched, false if there was a failure in operation (and therefore likely we wont be alerted)..</returns>
	private bool LoadLocalAsyncInternal(string name)
	{
		// A load is refused while a profile is already loaded or another async operation is
		// running.
		if (Current != null || m_asyncInProgress)
		{
			return false;
		}

		m_asyncInProgress = true;
		Thread loader = new Thread(new ParameterizedThreadStart(this.LoadThread));
		loader.Start(name);
		return true;
	}

	/// <summary>
	/// Thread entry point for async data load.
	/// </summary>
	/// <param name="args">Name of the save.</param>
	private void LoadThread(object args)
	{
		string name = (string)args;
		// This runs on the worker thread. Unity object calls must be deferred through
		// ExecuteOnMainThread.
		bool success = LoadLocalInternal(name);

		if (AsyncLoadComplete != null)
		{
            // The callback is queued only when there is a subscriber at that moment.
            ExecuteOnMainThread(() =>
            {
				if (success)
				{
					// Notify save has been post processed
					m_current.PostLoad();
				}
                AsyncLoadComplete(success);
            });
		}

		// This is cleared on the worker thread, possibly before the queued callback has run.
		m_asyncInProgress = false;
	}
	
	/// <summary>
	/// Handles an action execution on the main thread. Useful to get around problems executing
	/// functions that must be run on the main thread, eg. core code for Unity object management.
	/// </summary>
	/// <param name="action">Delegate code to execute.</param>
	private void ExecuteOnMainThread(Action action)
	{
		lock (m_actions)
		{
			m_actions.Add(action);
		}
	}

	/// <summary>
	/// Test to see if a save exists.
	/// </summary>
	/// <param name="name">Name of the save file without extension.</param>
	/// <returns>True if save exists, false if not.</returns>
	public static bool SaveExists(string name)
	{
		return ms_instance.SaveExistsInternal(name);
	}

	/// <summary>
	/// Test to see if a save exists.
	/// </summary>
	/// <param name="name">Name of the save file without extension.</param>
	/// <returns>True if save exists, false if not.</returns>
	private bool SaveExistsInternal(string name)
	{
		string filePath = Path.Combine(LocalSavePath, name + ".dat");
		// Only the main file is checked. A save that exists only as a _temp.dat file reports false
		// here.
		return File.Exists(filePath);
	}

	/// <summary>
	/// Save the current user instance to a file.
	/// Nothing is saved if the instance is null.
	/// </summary>
	public static void SaveLocal(string name = null)
	{
		ms_instance.SaveLocalInternal(name);
	}

	/// <summary>
	/// Save the current user instance to a file.
	/// Nothing is saved if the instance is null.
	/// </summary>
	private bool SaveLocalInternal(string name)
	{
		if(m_current == null)
		{
			return false;
		}

		if (name != null)
		{
			m_localName = name;
		}

		m_current.PreSave();

        // Setup the device id
        if (String.IsNullOrEmpty(m_current._deviceId) || !String.Equals(ZalnoviaCore.VendorIdentifier(), m_current._deviceId))
        {
            m_current._deviceId = ZalnoviaCore.VendorIdentifier();
        }

        // Serialize into memory
		Serialize();

		// Writes to _temp.dat and then moves it over the main file, so an interrupted write leaves
		// the old save intact.
		SaveToDisk();
		return true;
	}
	
	/// <summary>
	/// Saves the current user resource to file.
	/// </summary>
	/// <param name="name">User container name (use null to use last saved/loaded user).</param>
	public static void SaveLocalAsync(string name = null)
	{
		ms_instance.SaveLocalAsyncInternal(name);
	}
	
	/// <summary>
	/// Saves the current user resource to file.
	/// </summary>
	/// <param name="name">User container name (use null to use last saved/loaded user).</param>
	public bool SaveLocalAsyncInternal(string name)
	{
		// The flag is set here and is only cleared by SaveThread.
		if (m_asyncInProgress)
		{
			return false;
		}

		if (m_current == null)
		{
			return false;
		}

        if (name != null)
        {
            m_localName = name;
        }

        m_asyncInProgress = true;

        m_current.PreSave();

		Serialize();

		Thread saver = new Thread(new ThreadStart(this.SaveThread));
		saver.Start();
		return true;
	}

	private void SaveToDisk()
	{
		//	Path to local save location.
		string tempFile = System.IO.Path.Combine(LocalSavePath, m_localName + "_temp.dat");
		string filePath = System.IO.Path.Combine(LocalSavePath, m_localName + ".dat");

		// Now start writing out...
		{
			switch (m_serializerType)
			{
				case SerializerType.Json:
				{
					// Create a JSON serializer
					SaveJson(tempFile);
				}
				break;
			}
		}

		//	Attempt to copy over the temp file to the actual file location
		try
		{
			FileInfo info = new FileInfo(tempFile);

			// Let's ensure the file was created fine before overwriting the main save file..
			if (info.Exists)
			{
				if(info.Length > 0)
				{
					FileInfo destInfo = new FileInfo(filePath);
					if(destInfo.Exists)
					{
						// The destination is deleted first because FileInfo.MoveTo will not
						// overwrite an existing file.
						destInfo.Delete();
					}
					info.MoveTo(filePath);
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError("ZalnoviaSave: Exception deleting or swapping temp save file " + tempFile + " and final save file " + filePath + ": " + e.Message);
		}
	}

	private void SaveJson(string path)
	{
		// Create a JSON serializer
		Newtonsoft.Json.JsonSerializer jsonWriter = new Newtonsoft.Json.JsonSerializer();

		// There was an intermittent write issue on OSX where we will simply be unable to create/write to the file, so we need to
		// catch and log it...
		try
		{
			using (StreamWriter writer = new StreamWriter(path))
			{
				using (Newtonsoft.Json.JsonTextWriter jsonTextWriter = new Newtonsoft.Json.JsonTextWriter(writer))
				{
					jsonWriter.Serialize(jsonTextWriter, m_current);
				}
			}
		}
		catch (Exception e)
		{
			// A failed write leaves no temp file, so the main save is not replaced.
			ZalnoviaCore.Log("ZalnoviaSave: ERROR unable to open/create JSON file " + path + " message=" + e.Message);
			try
			{
				File.Delete(path);
			}
			catch (Exception deleteException)
			{
				ZalnoviaCore.Log("ZalnoviaSave: ERROR unable to delete JSON file " + path + " message=" + deleteException.Message);
			}
		}
	}

	/// <summary>
	///	Specific method for thread execution.
	/// </summary>
	private void SaveThread()
	{
		// One pass for each save request: clearing the flag ends the loop.
		while (m_asyncInProgress)
		{
            SaveToDisk();

			m_asyncInProgress = false;

			if (AsyncSaveComplete != null)
			{
                // Perform callback on main thread
				ExecuteOnMainThread(() =>
				{
					AsyncSaveComplete(true);
				 });
			}
		}
	}

	//==============================================================================================
	/* ENUMS */

	/// <summary>
	/// Describes a resolution path for a cloud save conflict.
	/// </summary>
	public enum ConflictResolution
	{
		/// <summary>
		///	Indicates the resolution should prompt the user for their preference.
		/// </summary>
		Prompt,

		/// <summary>
		/// Indicates the resolution should take the server upload (and overwrite the local settings).
		/// </summary>
		TakeServer,

		/// <summary>
		/// Indicates the resolution should take the local save (and overwrite the cloud save).
		/// </summary>
		TakeLocal,

		/// <summary>
		/// Indicates we should decide in favour of the latest timestamp of the two save indicators.
		/// </summary>
		Auto
	};

	/// <summary>
	/// Indicates the type of serializer format to use when we save down.
	/// 
	/// NOTE: This must be kept consistent, or will likely lead to save deserialize
	/// issues where the loading code doesn't match what we want to load.
	/// </summary>	
	public enum SerializerType
	{
		/// <summary>
		/// Standard JSON format.
		/// </summary>
		Json,

		/// <summary>
		/// Use an unencrypted binary file.
		/// </summary>		
		Binary,

		/// <summary>
		/// Encrypt the binary file for security/moddability.
		/// </summary>		
		EncryptedBinary
	};
}
