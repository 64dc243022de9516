/*
 * Debug helper that reads a JSON file from a fixed path, logs its full text and deserializes it
 * into SaveData with the loader's settings. It then logs whether an object came back.
 */
using Newtonsoft.Json;
using System.IO;
using UnityEngine;

public class TestDeserializer : MonoBehaviour
{
    public void TestDeserialize()
    {
        string path = "C:/Users/player/Desktop/savegame.json";
        if (!File.Exists(path))
        {
            Debug.LogError("File not found: " + path);
            return;
        }

        string json = File.ReadAllText(path);
        Debug.Log("JSON: " + json);

        var settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None, // ignore $type
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore
        };

        // Reads raw JSON only; the prefixed Base64 format written by the save manager is not
        // decoded here.
        SaveData data = JsonConvert.DeserializeObject<SaveData>(json, settings);
        Debug.Log("Deserialized: " + (data != null ? "Success" : "Failed"));
    }
}
