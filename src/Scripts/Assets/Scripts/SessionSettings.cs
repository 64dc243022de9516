/*
 * Holds values pushed from a session's settings data for the rest of the app's run and answers
 * typed lookups by key. It falls back to PlayerPrefs for any key it lacks. LoadFromObject fills
 * the dictionary and ClearSettings empties it. The getters read the dictionary first, so loaded
 * session values take priority over locally stored ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class SessionSettings : MonoBehaviour
{
    public static SessionSettings Instance { get; private set; }

    private Dictionary<string, object> _settings = new Dictionary<string, object>();

    public bool HasSessionSettings => _settings.Count > 0;

    [System.Serializable]
    private class SettingsWrapper
    {
        public string projectNaam;
		public string labelNaamKPI1; 
        public float energyPriceThreshold1;
		public float energyPriceThreshold2; 
        public int bandbreedteAfname;
		public int bandbreedteTeruglevering; 
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        // Survives scene loads, so values set before a scene change can still be read afterwards.
        DontDestroyOnLoad(gameObject);
    }

    public void LoadFromObject(PlayerJoinManager.SessionSettingsData data)
    {
        // Cleared first, so a null argument leaves no session values and every getter falls back
        // to PlayerPrefs.
        _settings.Clear();

        if (data == null)
            return;

        _settings["projectNaam"] = data.projectNaam;
        _settings["aantalSecLaatsteMissie"] = data.aantalSecLaatsteMissie;
        _settings["energyPriceThreshold1"] = data.energyPriceThreshold1;
		_settings["energyPriceThreshold2"] = data.energyPriceThreshold2;
        _settings["bandbreedteAfname"] = data.bandbreedteAfname;
		_settings["bandbreedteTeruglevering"] = data.bandbreedteTeruglevering;
    }

    public void ClearSettings()
    {
        _settings.Clear();
    }

    // --- GETTERS --- 
    public string GetString(string key, string fallback = "")
    {
        if (_settings.TryGetValue(key, out var val)) return val.ToString();
        return PlayerPrefs.GetString(key, fallback);
    }

    public float GetFloat(string key, float fallback = 0f)
    {
        // Values are stored boxed, so they go through ToString and are parsed again. A value that
        // doesn't parse is treated as absent, and PlayerPrefs answers instead.
        if (_settings.TryGetValue(key, out var val) && float.TryParse(val.ToString(), out float result))
            return result;
        return PlayerPrefs.GetFloat(key, fallback);
    }

    public int GetInt(string key, int fallback = 0)
    {
        if (_settings.TryGetValue(key, out var val) && int.TryParse(val.ToString(), out int result))
            return result;
        return PlayerPrefs.GetInt(key, fallback);
    }
}
