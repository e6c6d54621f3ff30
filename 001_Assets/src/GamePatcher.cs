/*
 * Brings locally stored data up to the server's patch level, driven one step per Update call
 * through the PatchState machine. First it asks the server for its current patch level and
 * compares that with the stored client version. If the server is ahead, it fetches the
 * per-platform file list, writes it to a manifest, and downloads the files one at a time through
 * FileDownloader. Then it stores the new version. Every path ends in CompletePatching, which
 * rebuilds the static PatchedFiles set from the manifest and raises OnPatchingComplete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Assets.Main.Script;
using UnityEngine;


// class which checks the patch server and downloads any files which may be required

internal class GamePatcher
{
    /// <summary>
    /// Handlers must be attached before patching ends, because PatchingComplete only turns true
    /// when this event has a subscriber.
    /// </summary>
    public System.EventHandler<PatchInfo> OnPatchingComplete;

    private FileDownloader fileDownloader;
    private Queue<string> filesToPatch;
    /// <summary>
    /// The server's level, set by CheckIfPatchRequired. It is used both in download URLs and as the
    /// version saved after downloading.
    /// </summary>
    private int currentServerPatchLevel;

    private const string patchManifest = "patchManifest.txt";
    /// <summary>
    /// The manifest lives in persistent storage, so the list of patched files carries over to later
    /// runs, even when no new patch is needed.
    /// </summary>
    private readonly string patchManifestFullPath = Application.persistentDataPath + "/" + patchManifest;
    private readonly CController m_controller;
    private readonly GameSettings m_gameSettings;

    /// <summary>
    /// Only chooses the final loading-screen text.
    /// </summary>
    private bool wasPatchRequired = false;


    /// <summary>
    /// Static, so every instance and reader shares one set. It is replaced, not merged, each time
    /// the manifest is read.
    /// </summary>
    public static HashSet<string> PatchedFiles { get; private set; }
    public PatchState CurrentPatchState { get; private set; }
    public bool PatchingComplete { get; private set; }

    public GamePatcher(CController controller)
    {
        m_controller = controller;
        m_gameSettings = controller.m_settings;

        PatchingComplete = false;
        CurrentPatchState = PatchState.None;
    }

    static GamePatcher()
    {
        PatchedFiles = new HashSet<string>();
    }

    /// <summary>
    /// Turns each manifest line into a bare ".txt" name. For example, "data/TextAsset_items.bytes"
    /// becomes "items.txt". With no manifest on disk the set stays empty.
    /// </summary>
    private void GetPatchedFileList()
    {
        PatchedFiles = new HashSet<string>();

        if (File.Exists(patchManifestFullPath))
        {
            var patchedFileRequests = File.ReadAllLines(patchManifestFullPath);
            foreach (var resource in patchedFileRequests)
            {
                var fileName = Path.GetFileNameWithoutExtension(resource);
                var actualName = fileName.Replace("TextAsset_", string.Empty);
                PatchedFiles.Add(actualName + ".txt");
            }

            foreach (var file in PatchedFiles)
            {
                CUtilities.logDebug("Patched file detected: " + file);
            }
        }
    }


    /// <summary>
    /// The server replies with a plain integer. Patching is needed only when that number is greater
    /// than the stored version. A non-OK status, a network error or a non-numeric body all count as
    /// no patch needed.
    /// </summary>
    private bool CheckIfPatchRequired()
    {
        CUtilities.logDebug("Checking if patching required...");

        var request = NetworkManager.CreatePatchHttpRequest(CUtilities.PATCH_SERVER_ROOT + "PatchInfoRequest.aspx");

        try
        {
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            if (response.StatusCode == HttpStatusCode.OK)
            {
                using (var stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        var responseText = reader.ReadToEnd();
                        currentServerPatchLevel = int.Parse(responseText);

                        if (currentServerPatchLevel > m_gameSettings.GetPatchVersion())
                        {
                            CUtilities.logDebug(string.Format("Patch required - current version={0} new version={1}", m_gameSettings.GetPatchVersion(), currentServerPatchLevel));
                            wasPatchRequired = true;
                            return true;
                        }
                        else
                        {
                            CUtilities.logDebug(string.Format("Patch not required - current version={0} new version={1}", m_gameSettings.GetPatchVersion(), currentServerPatchLevel));
                            return false;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            CUtilities.logDebug("Patch request failed: " + e.Message);
            m_controller.ControllerLoadingScreen.UpdateDetailsText("Patch info request failed");
            return false;
        }

        return false;

    }

    /// <summary>
    /// Each call does one step. State changes happen inside the step methods, so downloading
    /// spreads over many calls.
    /// </summary>
    public void Update()
    {
        switch (CurrentPatchState)
        {
            case PatchState.None:

                if (CheckIfPatchRequired())
                {
                    CUtilities.logDebug("Patching required");

                    m_controller.ScreenController.SetupUnpackingScreen();

                    m_controller.ControllerLoadingScreen.DisableOnlyOnceText();
                    m_controller.ControllerLoadingScreen.UpdateDetailsText("Checking for Updates...");
                    
                    CurrentPatchState = PatchState.CommenceDownload;
                }
                else
                {
                    CUtilities.logDebug("No patching required.");
                    CompletePatching();
                    // CompletePatching has already run once here. Once the state is Complete,
                    // every later Update runs it again.
                    CurrentPatchState = PatchState.Complete;
                }

                break;

            case PatchState.CommenceDownload:
              
                SetUpDownload();
                break;

            case PatchState.Downloading:

                DownloadPatch();
                break;

            case PatchState.Extracting:

                ExtractPatch();
                break;

            case PatchState.Complete:

                CompletePatching();
                break;
        }
    }

    private void ExtractPatch()
    {
        CUtilities.logDebug("Patching Complete! Setting new client patch level = " + currentServerPatchLevel);
        // The new version is saved once the queue is empty, whether or not each file downloaded,
        // because FileDownloader marks failures as complete too.
        m_gameSettings.SetPatchVersion(currentServerPatchLevel);

        CompletePatching();

        CurrentPatchState = PatchState.Complete;
    }

    private void SetUpDownload()
    {
        CUtilities.logDebug("Setting up patch download, attempting to obtain patch file list");

        GetPatchFileList();

        // filesToPatch stays null when the list request failed or didn't return OK. Patching then
        // ends without raising the stored version.
        if (filesToPatch == null)
        {
            CompletePatching();
            CurrentPatchState = PatchState.Complete;
            return;
        }

        CurrentPatchState = PatchState.Downloading;
    }

    // hit server to get list of patch files
    private void GetPatchFileList()
    {
        var platformString = GetPlatformString();

        var getPatchFileReqest = CUtilities.PATCH_SERVER_ROOT + "PatchFileRequest.aspx?platform=" + platformString;

        var request = NetworkManager.CreatePatchHttpRequest(getPatchFileReqest);

        try
        {
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            if (response.StatusCode == HttpStatusCode.OK)
            {
                using (var stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        var responseText = reader.ReadToEnd();

                        // Each line is one relative file name. Blank lines and both kinds of line
                        // ending are dropped.
                        var response2 = responseText.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        filesToPatch = new Queue<string>(response2);

                        // The manifest is written before any download starts, so it lists every
                        // requested file, including ones that later fail.
                        WritePatchManifest(filesToPatch);

                        CUtilities.logDebug("Successfully obtained patch file list, file count: " + filesToPatch.Count);
                    }
                }
            }
        }
        catch (Exception e)
        {
            CUtilities.logDebug("Patch request failed: " + e.Message);
        }
    }

    private void WritePatchManifest(Queue<string> filesToPatch)
    {
        if (File.Exists(patchManifestFullPath))
        {
            CUtilities.logDebug("Deleting old patch manifest");
            File.Delete(patchManifestFullPath);
        }

        CUtilities.logDebug("Writing patch manifest...");
        File.WriteAllLines(patchManifestFullPath, filesToPatch.ToArray());
        
    }

    private string GetPlatformString()
    {
        // Editor platforms map to a mobile build: the Mac editor to IOS and the Windows editor to
        // Android. Any other platform gets an empty string, which makes the URL segment empty.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            return "IOS";
        }

        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
        {
            return "Android";
        }

        return string.Empty;
    }

    // we keep only one loop running to get the files and download them. If a file is finished
    // (currently that just means we tried to get it, no big deal if it failed) we call GetNextFile()
    // for the next one in the queue.
    private void DownloadPatch()
    {
        // if a patch file is already downloading, update that. 
        // Else, get the next patch file!
        if (fileDownloader != null)
        {
            // Only one FileDownloader runs at a time. Until it reports complete, each call just
            // pumps it.
            if (!fileDownloader.m_complete)
            {
                fileDownloader.Update();
                return;
            }
        }
        if (filesToPatch.Count == 0)
        {
            CurrentPatchState = PatchState.Extracting;
            return;
        }
        
        // Each file is removed from the queue before its download is attempted, so a failed file
        // isn't retried.
        GetNextFile(filesToPatch.Dequeue());
    }

    private void GetNextFile(string fileName)
    {
        // A rejected name starts no download. The finished downloader stays in place, so the next
        // call takes the next file.
        if (!IsRelativeToPatchFolder(fileName))
        {
            CUtilities.logDebug("Skipping patch file with invalid name: " + fileName);
            return;
        }

        string strFilename1 = ResourceLocator.GetPatchPath() + fileName;


        // The URL is built as root + "patchfiles/<level>/<platform>/<name>". For example, level 42
        // on Android with name "a.txt" gives ".../patchfiles/42/Android/a.txt".
        string requestString1 = CUtilities.PATCH_SERVER_ROOT + "patchfiles/" + currentServerPatchLevel + "/" + GetPlatformString() + "/" + fileName;

        // special case for database
        if (fileName == "text.db")
        {
            // The database has its own target path instead of the patch folder.
            strFilename1 = ResourceLocator.GetTextDBPatchPath();
        }

        CUtilities.logDebug("Logging Patch Download");
        CUtilities.logDebug(requestString1);
        CUtilities.logDebug(strFilename1);

        // The FileDownloader constructor blocks here while it opens the connection.
        fileDownloader = new FileDownloader(requestString1, strFilename1, DateTime.Now);
        m_controller.ControllerLoadingScreen.UpdateDetailsText("Patching: " + Path.GetFileNameWithoutExtension(fileName));
    }

    // a patch file name must stay below the patch folder
    private static bool IsRelativeToPatchFolder(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
            return false;

        // Splits on both slash kinds and rejects any ".." segment, even one surrounded by spaces.
        // For example, "x/ ../y" fails and "x/y.txt" passes.
        foreach (var part in fileName.Split('/', '\\'))
        {
            if (part.Trim() == "..")
                return false;
        }

        return true;
    }

    // sends a message that patching is done
    private void CompletePatching()
    {
        // Reloads PatchedFiles from the manifest that was just written, or from one kept on disk
        // from earlier.
        GetPatchedFileList();
        if (wasPatchRequired)
        {
            m_controller.ControllerLoadingScreen.UpdateDetailsText("Update Complete! Please wait...");
        }
        else
        {
            m_controller.ControllerLoadingScreen.UpdateDetailsText("Connecting. Please wait...");
        }
        if (OnPatchingComplete != null)
        {
            // If no handler is attached, the event isn't raised and PatchingComplete stays false.
            OnPatchingComplete(this, new PatchInfo());

            PatchingComplete = true;
        }
    }


    public enum PatchState
    {
        None,
        CommenceDownload,
        Downloading,
        Extracting,
        Complete
    }
}
