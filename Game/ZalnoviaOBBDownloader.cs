/*
 * Boots an Android build whose content may sit in a separate expansion (OBB) file: it downloads
 * that file when missing, copies the files named in a StreamingAssets list into persistent
 * storage, and then loads the start scene. On other platforms, or when an APK in the data folder
 * is over 50 MB, it starts the game at once. Otherwise Start either extracts straight away, when
 * the main OBB path is found, or runs the DownloadOBB coroutine, whose progress Update shows while
 * m_bDownloading is set. Extraction ends in OnDownloadComplete, and the game then starts only when
 * OnApplicationPause reports a resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class ZalnoviaOBBDownloader : MonoBehaviour {
    public bool m_DownloadLogging = false;
    public bool m_ExtractLogging = false;

    [SerializeField] Text DownloadTitle;
    [SerializeField] GameObject DownloadingProgress;
    [SerializeField] string m_startSceneName;
    [SerializeField] Slider ProgressBar;
    [SerializeField] Text PercentageCompleteText;
    [SerializeField] Text ProgressFractionText;
    [SerializeField] Text DownloadSpeedText;
    [SerializeField] Text TimeRemainingText;
    /// <summary>
    /// Passed to GooglePlayDownloader.SetPublicKey just before the download coroutine starts.
    /// </summary>
    [SerializeField] string m_GoogleAppPublicKey;

    /// <summary>
    /// Set in Awake from GooglePlayDownloader.GetExpansionFilePath; stays null when no external
    /// storage is reported.
    /// </summary>
    string m_expansionPath;

    const string k_sExtractListFile = "AndroidExtractList.txt";
    const float k_fExtractFrameTime = 0.25f;

    bool m_bDownloading = false;
    bool m_bExtracting = false;
    bool m_WaitingForResume;
    /// <summary>
    /// Static, so other code can read it after the scene changes; Start sets it true and sets it
    /// back to false only when it finds a large APK.
    /// </summary>
    public static bool g_bIsSplitBinaryBuild = false;

    [NonSerialized]
    public static Action StartGameEvent;

    void Awake() {
        Debug.Log("ZalnoviaOBBDownloader: In Awake!");
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        DownloadingProgress.SetActive(false);

        // Off Android there is nothing to download, so the game starts here and Destroy removes
        // only this component.
        if (!GooglePlayDownloader.RunningOnAndroid()) {
            Debug.Log("ZalnoviaOBBDownloader: not on android!");
            StartGame();
            Destroy(this);
            return;
        }

        m_expansionPath = GooglePlayDownloader.GetExpansionFilePath();

        if (m_expansionPath == null) {
            Debug.LogError("ZalnoviaOBBDownloader: No external storage!");
            return;
        }
    }

    void Start() {
        if (m_DownloadLogging) {
            Debug.Log("ZalnoviaOBBDownloader: Performing split binary check");
        }

        // Assumed true until an APK over the size limit proves otherwise.
        g_bIsSplitBinaryBuild = true;

        string[] files = Directory.GetFiles(Application.dataPath);

        foreach (var f in files) {
            if (f.EndsWith("apk")) {
                FileInfo fi = new FileInfo(f);

                if (m_DownloadLogging) {
                    Debug.Log("APK file " + f + " size: " + fi.Length);
                }

                // The limit is 50 * 1024 * 1024 = 52,428,800 bytes; a larger APK is taken to hold
                // all content itself.
                if (fi.Length > 50 * 1024 * 1024) {
                    Debug.Log("apk is > 50mb, so can't be a split binary");
                    g_bIsSplitBinaryBuild = false;
                    StartGame();
                    return;
                }
            }
        }

        if (m_DownloadLogging) {
            Debug.Log("ZalnoviaOBBDownloader: Split binary build so performing download check");
        }

        string mainPath = GooglePlayDownloader.GetMainOBBPath(m_expansionPath);

        if (mainPath != null) {
            // Main file is available
            Debug.Log("Expansion file already exists");

            // In case of interruption during OBB->StreamingAssets extraction
            // perform the extraction here. If an already-extracted file
            // exists, the process will quickly be skipped.
            //
            ExtractOBBStreamingAssets();
            return;
        } else {
            // Main file is not available, download required
            if (m_DownloadLogging) {
                Debug.Log("ZalnoviaOBBDownloader: Starting OBB download...");
            }

            GooglePlayDownloader.SetPublicKey(m_GoogleAppPublicKey);
            StartCoroutine(DownloadOBB());
        }
    }

    void Update() {
        if (m_bDownloading) {
            // The same integer percent feeds the label and the slider value.
            int iProgress = GooglePlayDownloader.GetProgressPercent();
            PercentageCompleteText.text = iProgress + "%";
            ProgressFractionText.text = GooglePlayDownloader.GetProgressFraction();
            DownloadSpeedText.text = GooglePlayDownloader.GetSpeedOfDownload() + " KB/s";
            TimeRemainingText.text = "Time Remaining: " + GooglePlayDownloader.GetTimeRemaining();
            // set slider progress value
            ProgressBar.value = iProgress;
        }
    }

    /// <summary>
    /// Shows the progress UI, asks the downloader to fetch, then polls for completion before
    /// handing over to extraction.
    /// </summary>
    IEnumerator DownloadOBB() {
        ShowProgress();
        GooglePlayDownloader.FetchOBB();
        m_bDownloading = true;
        DownloadingProgress.SetActive(true);
        DownloadTitle.text = "Downloading Required Files";

        if (m_DownloadLogging) {
            Debug.Log("ZalnoviaOBBDownloader: Downloading OBB...");
            Debug.Log("ZalnoviaOBBDownloader: expansionPath=" + m_expansionPath);
        }


        GooglePlayDownloader.PrintOBBData();

        bool isDownloadComplete = false;

        // Polls once per second rather than every frame.
        do {
            yield return new WaitForSeconds(1f);
            isDownloadComplete = GooglePlayDownloader.IsDownloadComplete();
            Debug.Log("ZalnoviaOBBDownloader: in do while loop");

        } while (!isDownloadComplete);

        Debug.Log("ZalnoviaOBBDownloader: finished do while loop");

        DownloadTitle.text = "Loading Required Files";

        // After completion, waits a frame at a time until the downloader reports a non-empty main
        // OBB path.
        while (String.IsNullOrEmpty(GooglePlayDownloader.GetMainOBBPath())) {
            yield return null;
            Debug.Log("ZalnoviaOBBDownloader: Waiting for file to exist");
        }

        Debug.Log("ZalnoviaOBBDownloader: file move complete");

        // Clearing this stops Update's UI refresh and stops OnApplicationPause from re-requesting
        // the download.
        m_bDownloading = false;

        if (m_DownloadLogging) {
            Debug.Log("ZalnoviaOBBDownloader: OBB download complete.");
        }

        ExtractOBBStreamingAssets();
    }

    void OnApplicationPause(bool bPaused) {
        Debug.Log("Application Paused: " + bPaused);

        // Resume file download
        if (!bPaused && m_bDownloading) {
            GooglePlayDownloader.FetchOBB();
        }

        // Start game after screen appears again
        if (!bPaused && m_WaitingForResume) {
            StartGame();
        }
    }

    void ExtractOBBStreamingAssets() {
        if (m_ExtractLogging) {
            Debug.Log("ZalnoviaOBBDownloader: Extracting streaming assets...");
        }

        StartCoroutine(ExtractFileList(k_sExtractListFile));
    }

    /// <summary>
    /// Loads the list from streamingAssetsPath through WWW; its first line is a timestamp and each
    /// later non-empty line is a relative file path to copy.
    /// </summary>
    IEnumerator ExtractFileList(string sFile) {
        string sURL = Application.streamingAssetsPath + "/" + sFile;

        if (m_ExtractLogging) {
            Debug.Log("ZalnoviaOBBDownloader: Looking for extract list file " + sURL);
        }

        WWW www = new WWW(sURL);
        yield return www;

        if (String.IsNullOrEmpty(www.error) && www.text != null) {
            // Read the extract list
            //
            string[] sLines = www.text.Split(new string[] { Environment.NewLine },
                StringSplitOptions.RemoveEmptyEntries);

            // Work out if we need to extract from the OBB.
            // We check against the extraction list timestamp (always the first line).
            bool bOBBExtractFileIsNew = true;
            // The new timestamp is compared with the first line of a file at the same relative
            // path under persistent storage.
            string existingPath = Application.persistentDataPath + "/StreamingAssets/" + sFile;
            if (File.Exists(existingPath)) {
                // Retrieve the timestamp in the new file
                DateTime newtimestamp = Convert.ToDateTime(sLines[0]);

                // Retrieve the timestamp from the existing file
                try {
                    using (StreamReader sr = new StreamReader(existingPath)) {
                        String line = sr.ReadLine();
                        DateTime oldtimestamp = Convert.ToDateTime(line);
                        if (m_ExtractLogging) {
                            Debug.Log("ZalnoviaOBBDownloader: comparing obb extract list date " + newtimestamp + " vs local file date " + oldtimestamp);
                        }
                        // Equal timestamps count as up to date, so extraction runs only when the
                        // list is strictly newer than the stored one.
                        if (newtimestamp.ToUniversalTime() <= oldtimestamp.ToUniversalTime()) {
                            bOBBExtractFileIsNew = false;
                        }
                    }
                } catch (Exception) {
                    // something's wrong with the file
                }
            }

            if (bOBBExtractFileIsNew) {
                // Extract new files
                m_bExtracting = true;

                // Clean the directory to start fresh
                if (Directory.Exists(Application.persistentDataPath + "/StreamingAssets")) {
                    // Recursive delete removes files from earlier extractions that the new list
                    // may no longer name.
                    Directory.Delete(Application.persistentDataPath + "/StreamingAssets", true);
                }

                // Starts at 1 to skip the timestamp line; waiting on each ExtractFile copies files
                // one at a time in list order.
                for (int i = 1; i < sLines.Length; i++) {
                    yield return StartCoroutine(ExtractFile(sLines[i]));
                }

                m_bExtracting = false;
            }
        }
        // Reached whether or not the list loaded or anything was extracted, so the flow always
        // moves on to OnDownloadComplete.
        HideProgress();

        OnDownloadComplete();
    }

    /// <summary>
    /// Copies one file from StreamingAssets to the same relative path under
    /// persistentDataPath/StreamingAssets, creating folders as needed.
    /// </summary>
    IEnumerator ExtractFile(string sFile) {
        string sURL = Application.streamingAssetsPath + "/" + sFile;

        if (m_ExtractLogging) {
            Debug.Log("ZalnoviaOBBDownloader: extracting file " + sURL + "...");
        }

        WWW www = new WWW(sURL);
        yield return www;

        // A failed read is only logged (when extract logging is on), and the caller still goes on
        // to the next file.
        if (String.IsNullOrEmpty(www.error) && www.bytes != null) {
            // Save the file to persistent data
            //
            string sFilePath = Application.persistentDataPath + "/StreamingAssets/" + sFile;
            string sFileDir = Path.GetDirectoryName(sFilePath);

            if (m_ExtractLogging) {
                Debug.Log("ZalnoviaOBBDownloader: saving file " + sFilePath + "...");
            }

            if (!Directory.Exists(sFileDir)) {
                Directory.CreateDirectory(sFileDir);
            }

            File.WriteAllBytes(sFilePath, www.bytes);

            if (m_ExtractLogging) {
                Debug.Log("ZalnoviaOBBDownloader: " + sFile + " successfully extracted.");
            }
        } else if (m_ExtractLogging) {
            Debug.Log("ZalnoviaOBBDownloader: " + sFile + " extraction failed.");
        }

        // Runs on both the success and failure paths.
        www.Dispose();
    }

    private void ShowProgress() {
        ProgressBar.gameObject.SetActive(true);
    }

    private void HideProgress() {
        ProgressBar.gameObject.SetActive(false);
    }

    public void OnDownloadComplete() {
        m_WaitingForResume = true;
        // The game does not start here; StartGame is called from OnApplicationPause when the app
        // next resumes.
        GooglePlayDownloader.RunDummyActivity();
    }

    public void StartGame() {
        Debug.Log("StartGame");
        // fix for low-memory devices choking during high-memory-usage periods
        ZalnoviaCore.Log("Bootloader: sys memory size=" + SystemInfo.systemMemorySize);
        // systemMemorySize is reported in megabytes, so this applies to devices with 640 MB or
        // less.
        if (SystemInfo.systemMemorySize <= 640) {
            ZalnoviaCore.SetLibGCFreeSpaceDivisor(16);
        }

        // Load the first level
        if (!String.IsNullOrEmpty(m_startSceneName)) {
            UnityEngine.SceneManagement.SceneManager.LoadScene(m_startSceneName, UnityEngine.SceneManagement.LoadSceneMode.Single);
            if (StartGameEvent != null) {
                StartGameEvent.Invoke();
            }
        }
    }
}
