/*
 * Saves, loads, lists and deletes game saves on a remote backend over HTTP, with each operation
 * written as a Unity coroutine that has to be started with StartCoroutine. SaveGame packs the
 * inventory, holon and grid JSON into a SaveSlotData keyed by username and slot, serializes it
 * with Newtonsoft.Json and POSTs it. LoadGame and ListSaveSlots send GET requests, parse the
 * response and pass the result to a caller-supplied callback. DeleteSaveSlot sends a DELETE
 * request. Results reach the caller only through those callbacks or through log output, never
 * through a return value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// Game payload that is nested inside a slot record; gridJson is an already-serialized string, so
/// it is embedded as a JSON string value, not as an object.
/// </summary>
[System.Serializable]
public class SaveData_old
{
    public InventoryObject inventory;
    public HolonObject holon;
    public string gridJson;
}

/// <summary>
/// Request body for the save endpoint and expected shape of the load response; its field names
/// become JSON keys exactly as written.
/// </summary>
[System.Serializable]
public class SaveSlotData
{
    public string username;
    public int slot;
    public SaveData_old game_data;
}

/// <summary>
/// JsonUtility cannot parse a bare top-level array, so the list response is read through this
/// object with a saves array.
/// </summary>
[System.Serializable]
public class SaveSlotsWrapper
{
    public SaveSlot[] saves;
}

[System.Serializable]
public class SaveSlot
{
    public int slot;
}

public class SaveManager : MonoBehaviour
{

    private string backendUrl = "https://saves-backend.example";
    [SerializeField] private BaseGameManager gameManager;

    public IEnumerator SaveGame(string username, int slot, InventoryObject inventory, HolonObject holon, string gridJson)
    {
        // Only slots 1 through 6 are accepted; a slot of 0 or 7 logs an error and ends the
        // coroutine before any request is made.
        if (slot < 1 || slot > 6)
        {
            Debug.LogError("Invalid save slot! Must be between 1 and 6.");
            yield break;
        }

        SaveData_old data = new SaveData_old
        {
            inventory = inventory,
            holon = holon,
            gridJson = gridJson
        };

        var saveSlotData = new SaveSlotData
        {
            username = username,
            slot = slot,
            game_data = data
        };

        string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(saveSlotData);
        using UnityWebRequest request = new UnityWebRequest(backendUrl + "/save", "POST");
        // The UTF-8 bytes of the JSON become the raw request body, and the buffer handler keeps
        // the response text so it can be logged.
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        // The coroutine pauses here until the server responds or the request fails.
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log($"Game saved successfully in slot {slot}.");
            print(request.downloadHandler.text);
        }
        else
        {
            Debug.LogError("Error saving game: " + request.error + "\nResponse: " + request.downloadHandler.text);
        }
    }

    public IEnumerator LoadGame(string username, int slot, Action<SaveSlotData> onLoadSuccess)
    {
        if (slot < 1 || slot > 6)
        {
            Debug.LogError("Invalid load slot! Must be between 1 and 6.");
            yield break;
        }

        // The username is URL-escaped so that characters such as spaces or ampersands cannot break
        // the query string; the slot is an int and needs no escaping.
        string url = $"{backendUrl}/load?username={UnityWebRequest.EscapeURL(username)}&slot={slot}";
        using UnityWebRequest request = UnityWebRequest.Get(url);
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            print(request.downloadHandler.text);
            // Newtonsoft leaves any fields missing from the response at their default values.
            SaveSlotData saveData = Newtonsoft.Json.JsonConvert.DeserializeObject<SaveSlotData>(request.downloadHandler.text);
            Debug.Log($"Game loaded from slot {slot}.");
            // The callback is optional; on a failed request it is never called, so the caller gets
            // no signal apart from the logged error.
            onLoadSuccess?.Invoke(saveData);
            print(saveData.game_data.inventory.Container.Count);
        }
        else
        {
            Debug.LogError("Error loading game: " + request.error);
        }
    }

    public IEnumerator ListSaveSlots(string username, Action<List<int>> onSlotsReceived)
    {
        string url = backendUrl + "/list_saves?username=" + UnityWebRequest.EscapeURL(username);
        using UnityWebRequest request = UnityWebRequest.Get(url);
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            // This response is parsed with Unity's JsonUtility rather than Newtonsoft, and slot
            // numbers are collected in the order the server lists them.
            var saveSlots = JsonUtility.FromJson<SaveSlotsWrapper>(request.downloadHandler.text);
            List<int> slots = new List<int>();

            foreach (var save in saveSlots.saves)
            {
                slots.Add(save.slot);
            }

            onSlotsReceived?.Invoke(slots);
        }
        else
        {
            Debug.LogError("Error listing saves: " + request.error);
        }
    }

    public IEnumerator DeleteSaveSlot(string username, int slot)
    {
        if (slot < 1 || slot > 6)
        {
            Debug.LogError("Invalid slot! Must be between 1 and 6.");
            yield break;
        }

        string url = $"{backendUrl}/delete?username={UnityWebRequest.EscapeURL(username)}&slot={slot}";
        using UnityWebRequest request = UnityWebRequest.Delete(url);
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log($"Save slot {slot} deleted.");
        }
        else
        {
            Debug.LogError("Error deleting save slot: " + request.error);
        }
    }
}
