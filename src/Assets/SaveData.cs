/*
 * Stores, loads and deletes game saves through native file dialogs. Saving serializes SaveData
 * with Newtonsoft.Json, Base64-encodes the UTF-8 bytes behind a version prefix and writes the
 * result. Loading reads the chosen file and accepts prefixed Base64, raw JSON or plain Base64
 * JSON. It then deserializes the data and hands it to the game manager. Every operation updates
 * lastUsedDirectory from the chosen path so that the next dialog opens there, and projectNaam,
 * read in Awake, goes into the suggested save name.
 */
using Newtonsoft.Json;
using SFB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

[System.Serializable]
public class InventorySaveData
{
    public List<InventorySlot> container;
}

[System.Serializable]
public class HolonSaveData
{
    public List<HolonSlot> container;
}

[System.Serializable]
public class SaveData
{
    public InventorySaveData inventory;
    public HolonSaveData holon;
    /// <summary>
    /// Grid state is kept as a JSON string, so it is embedded as an escaped string inside the outer
    /// save JSON.
    /// </summary>
    public string gridJson;
}

public class LocalSaveManager : MonoBehaviour
{
    /// <summary>
    /// Receives loaded data; must be assigned in the inspector or loading fails at the hand-off.
    /// </summary>
    [SerializeField] private BaseGameManager baseGameManager;
    private string lastUsedDirectory;
    private string projectNaam;

    // Versioned prefix we write when saving. Keep in sync everywhere.
    private const string SAVE_MAGIC = "LH_SAVE_V1:";

    // Single reusable settings object (no references needed after initialization).
    private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
    {
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        TypeNameHandling = TypeNameHandling.None,                 // <-- important: no into-type tags
        MetadataPropertyHandling = MetadataPropertyHandling.Ignore // ignore any stray $... props
    };

    /// <summary>
    /// Session settings take priority over PlayerPrefs; if neither provides a name, projectNaam
    /// stays null and the suggested name becomes the date followed by "__scenario".
    /// </summary>
    void Awake()
    {
        lastUsedDirectory = Application.persistentDataPath; // Default save location

        if (SessionSettings.Instance != null)
        {
            projectNaam = SessionSettings.Instance.GetString("projectNaam", "");
        }
        else if (PlayerPrefs.GetString("projectNaam") != "")
        {
            projectNaam = PlayerPrefs.GetString("projectNaam");
        }
    }

    /// <summary>
    /// Returns immediately; writing happens in the dialog callback, so data is serialized at the
    /// moment the user confirms, not when this is called.
    /// </summary>
    public void SaveGame(SaveData data)
    {
        // Open File Save Dialog
        var extensions = new[]
        {
            new ExtensionFilter("Local Heroes Opslag", "localheroes"),
            new ExtensionFilter("All Files", "*")
        };

        StandaloneFileBrowser.SaveFilePanelAsync(
            "Geef je save een naam",
            lastUsedDirectory,
            DateTime.Now.ToString("yyyyMMdd") + "_" + projectNaam + "_scenario",
            "localheroes",
            path =>
            {
                // An empty path is how the dialog reports cancel.
                if (string.IsNullOrEmpty(path))
                {
                    Debug.Log("Save canceled.");
                    return;
                }

                // ensure extension
                if (!path.EndsWith(".localheroes", StringComparison.OrdinalIgnoreCase))
                    path += ".localheroes";

                // Set before writing, so even a failed save remembers the folder.
                lastUsedDirectory = Path.GetDirectoryName(path);

                // Serialization and IO errors are logged instead of thrown, so callers get no
                // failure signal.
                try
                {
                    // Serialize and encode
                    string json = JsonConvert.SerializeObject(data, Formatting.None, jsonSettings);
                    string outText = EncodeSave(json);

                    File.WriteAllText(path, outText, Encoding.UTF8);

                    Debug.Log("Game saved to: " + path);
                    // The figure is the character count divided by 1024; Base64 text is ASCII, so
                    // it roughly matches the file size.
                    Debug.Log($"Payload size in KB: {outText.Length / 1024f:F1}");
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Save failed: {ex}");
                }
            }
        );
    }

    public void LoadGame()
    {
        var extensions = new[]
        {
            new ExtensionFilter("Local Heroes Opslaan", "localheroes"),
            new ExtensionFilter("JSON Files", "json"),
            new ExtensionFilter("All Files", "*")
        };

        StandaloneFileBrowser.OpenFilePanelAsync(
            "Spel laden",
            lastUsedDirectory,
            extensions,
            multiselect: false,
            paths =>
            {
                // Handling moves into a coroutine on this component, which waits one frame before
                // touching the file.
                StartCoroutine(LoadGameFromPaths(paths));
            }
        );
    }

    private IEnumerator LoadGameFromPaths(string[] paths)
    {
        yield return null;

        // A null, empty or blank selection is treated as cancel.
        if (paths == null || paths.Length == 0 || string.IsNullOrEmpty(paths[0]))
        {
            Debug.Log("File selection canceled by user.");
            yield break;
        }

        string path = paths[0];
        lastUsedDirectory = Path.GetDirectoryName(path);

        // A vanished file ends loading without any log.
        if (!File.Exists(path)) yield break;

        // Read and decode permissively.
        string raw = File.ReadAllText(path, System.Text.Encoding.UTF8);
        // TryDecodeSave only checks the leading character or prefix, so the JSON may still fail to
        // parse below.
        if (!TryDecodeSave(raw, out string json))
        {
            Debug.LogError("Onbekend of corrupt save-bestand (geen JSON/Base64 save).");
            yield break;
        }

        SaveData data = null;
        try
        {
            // No more type headers, so we can deserialize directly. Use settings anyway for leniency.
            var settings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.None,
                MetadataPropertyHandling = MetadataPropertyHandling.Ignore
            };

            // These are the same options as jsonSettings; $-prefixed metadata properties are
            // ignored, and no type names are read.
            data = JsonConvert.DeserializeObject<SaveData>(json, settings);
        }
        catch (Exception ex)
        {
            Debug.LogError("Save load failed (JSON parse): " + ex.Message);
            yield break;
        }

        // A file whose JSON is the literal null parses without error but yields no data.
        if (data == null)
        {
            Debug.LogError("Save load failed: data is null.");
            yield break;
        }

        // Continue with the existing pipeline
        baseGameManager.LoadGameData();
        // LoadGameData runs first, then the parsed data is applied in a coroutine owned by the
        // game manager, so it keeps running independently of this component.
        baseGameManager.StartCoroutine(baseGameManager.LoadGameDataFromCoroutine(data));
    }

    /// <summary>
    /// Deletes the selected file straight away, with no confirmation step; the filter lists JSON
    /// and all files.
    /// </summary>
    public void DeleteSave()
    {
        var extensions = new[]
        {
            new ExtensionFilter("JSON Files", "json"),
            new ExtensionFilter("All Files", "*")
        };

        StandaloneFileBrowser.OpenFilePanelAsync(
            "Select Save to Delete",
            lastUsedDirectory,
            extensions,
            multiselect: false,
            paths =>
            {
                if (paths == null || paths.Length == 0 || string.IsNullOrEmpty(paths[0]))
                {
                    Debug.Log("Delete canceled.");
                    return;
                }

                string path = paths[0];
                lastUsedDirectory = Path.GetDirectoryName(path);

                try
                {
                    // A missing file produces a warning, not an exception.
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                        Debug.Log("Save deleted: " + path);
                    }
                    else
                    {
                        Debug.LogWarning("Save file not found: " + path);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Delete failed: {ex}");
                }
            }
        );
    }

    // ---------- Encoding / Decoding helpers ----------

    // Encode to: LH_SAVE_V1:<BASE64>
    private string EncodeSave(string json)
    {
        // Example: json "{}" gives bytes 7B 7D, Base64 "e30=", and the final text
        // "LH_SAVE_V1:e30=".
        var bytes = Encoding.UTF8.GetBytes(json);
        string b64 = Convert.ToBase64String(bytes);
        return SAVE_MAGIC + b64;
    }

    // Accept new format, raw JSON (legacy), or base64(JSON) on disk.
    private bool TryDecodeSave(string raw, out string json)
    {
        json = null;
        // Empty or null content cannot be a save.
        if (string.IsNullOrEmpty(raw)) return false;

        // Trimming strips surrounding whitespace or newlines added by editors before the prefix
        // checks.
        raw = raw.Trim();

        // raw JSON
        if (raw.StartsWith("{") || raw.StartsWith("["))
        {
            // Raw JSON is checked first and returned unvalidated; parsing happens in the caller.
            json = raw;
            return true;
        }

        // versioned magic
        if (raw.StartsWith(SAVE_MAGIC, StringComparison.Ordinal))
        {
            // Anything after the prefix that is not valid Base64 throws inside the try, and the
            // method returns false.
            string b64 = raw.Substring(SAVE_MAGIC.Length).Trim();
            try
            {
                byte[] bytes = Convert.FromBase64String(b64);
                json = Encoding.UTF8.GetString(bytes);
                return true;
            }
            catch
            {
                return false;
            }
        }

        // plain base64 of JSON
        try
        {
            // Fallback for Base64 files without the prefix: "e30=" decodes to "{}" and is
            // accepted, while text that decodes to anything not starting with { or [ is rejected.
            byte[] bytes = Convert.FromBase64String(raw);
            string maybeJson = Encoding.UTF8.GetString(bytes).Trim();
            if (maybeJson.StartsWith("{") || maybeJson.StartsWith("["))
            {
                json = maybeJson;
                return true;
            }
        }
        catch { /* not base64 */ }

        return false;
    }
}
