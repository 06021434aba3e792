/*
 * Adds a "Diagnostics" section to the DebugPanel while this singleton is enabled. The section
 * holds buttons for graphics quality, the FPS display, the track, UI rendering, the ScreenManager
 * and the simulation, followed by read-only device information. Awake hides the child FPSCounter,
 * which ResetFPS, MinFps and MaxFps read from. OnEnable registers the section and OnDisable
 * removes it, so the section exists only while the component is enabled.
 */
using System;
using UnityEngine;

public class Diagnostics : ZalnoviaSingleton<Diagnostics>
{
	private Camera       mainCamera;
	private FPSCounter   fpsCounter;
	public float         UpdateRate;
	public float         ZAxisOffset;

	void Awake()
	{
		// Needs an FPSCounter on this object or a child. If there is none, this returns null and
		// the next line throws.
		fpsCounter = GetComponentInChildren<FPSCounter>();
		fpsCounter.IsShowing = false;
	}

	void OnEnable()
	{
		if(DebugPanel.Exists)
		{
			// The section name is the key that OnDisable uses to unregister, so both strings must
			// stay the same.
			DebugPanel.RegisterSection("Diagnostics", 90, RenderDiagnosticsPanel);
		}
	}

	void OnDisable()
	{
		if(DebugPanel.Exists)
		{
			DebugPanel.UnregisterSection("Diagnostics");
		}
	}

	void RenderDiagnosticsPanel()
	{
		GUILayout.Label("Current quality: " + QualitySettings.GetQualityLevel());

		if(GUILayout.Button("Decrease quality"))
		{
			QualitySettings.DecreaseLevel();
			// The level is read back after the change because DecreaseLevel leaves it unchanged at
			// the lowest level. ShaderLods therefore always gets the level that is actually in
			// use.
			ShaderLods.SetLod(QualitySettings.GetQualityLevel());
		}

		if(GUILayout.Button("Increase quality"))
		{
			QualitySettings.IncreaseLevel();
			ShaderLods.SetLod(QualitySettings.GetQualityLevel());
		}

		if(GUILayout.Button("Toggle FPS"))
		{
			fpsCounter.IsShowing = !fpsCounter.IsShowing;
		}                                    
		
		if(GUILayout.Button("Toggle Track"))
		{
			Game.Race.Track.ToggleTrackEnabled();
		}

		if(GUILayout.Button("Toggle UI Rendering"))
		{
			// The camera is looked up by name on every click, so an object named
			// "ScreenSpaceCamera" with a Camera must exist.
			Camera uiCam = GameObject.Find("ScreenSpaceCamera").GetComponent<Camera>();
			uiCam.enabled = !uiCam.enabled;
		}

		if(GUILayout.Button("Destroy ScreenManager"))
		{
			// This destroys the whole GameObject that holds the ScreenManager, not just the
			// component.
			GameObject.Destroy(Game.ScreenManager.gameObject);
			Debug.LogError("Kaboom");
		}

		if(GUILayout.Button("Toggle Simulation"))
		{
			// Flips a static flag on FakeServer, so the change reaches every reader of that flag.
			FakeServer.DebugPause = !FakeServer.DebugPause;
		}

		GUILayout.Label("Device Model: " + SystemInfo.deviceModel);
		GUILayout.Label("Device Name: " + SystemInfo.deviceName);
		GUILayout.Label("Device Type: " + SystemInfo.deviceType);
		
		GUILayout.Label("System Memory Size: " + SystemInfo.systemMemorySize);
		GUILayout.Label("Graphics Memory Size: " + SystemInfo.graphicsMemorySize);
		
		GUILayout.Label("Processor Type: " + SystemInfo.processorType);
		GUILayout.Label("Processor Count: " + SystemInfo.processorCount);
		GUILayout.Label("Processor Frequency: " + SystemInfo.processorFrequency);
		
		GUILayout.Label("Graphics Device Name: " + SystemInfo.graphicsDeviceName);
		GUILayout.Label("Graphics Device ID: " + SystemInfo.graphicsDeviceID);
		GUILayout.Label("Graphics Device Type: " + SystemInfo.graphicsDeviceType);
		GUILayout.Label("Graphics Device Version: " + SystemInfo.graphicsDeviceVersion);
		GUILayout.Label("Graphics Device Vendor: " + SystemInfo.graphicsDeviceVendor);
		GUILayout.Label("Graphics Device Vendor ID: " + SystemInfo.graphicsDeviceVendorID);


	}
	public void ResetFPS()
	{
		// ResetFPS can be called before Awake has run, so the counter is fetched here if it is
		// still missing.
		if (fpsCounter == null)
		{
			fpsCounter = GetComponentInChildren<FPSCounter>();
		}
		fpsCounter.Reset();
	}

	/// <summary>
	/// Both properties pass the counter's values through. Just after ResetFPS both read 0.
	/// </summary>
	public int MinFps { get { return fpsCounter.MinSinceLastReset; } }
	public int MaxFps { get { return fpsCounter.MaxSinceLastReset; } }
}
