/*
 * Fetches the signed-in user's past sessions whenever the panel is enabled and fills a container
 * with one row per session. The request sends a bearer token from UserSession, and the loading
 * indicator is shown while it runs. The JSON array in the reply is wrapped so JsonUtility can read
 * it. Old rows are destroyed and rebuilt from the prefab, or the empty text is shown when no
 * sessions come back. Disabling the panel disposes the running load and hides the indicator.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;

public class SessionHistoryPanel : MonoBehaviour
{
    [Header("UI")]
    public Transform historyContainer;
    public GameObject historyItemPrefab;
    public GameObject loadingIndicator;
    public TextMeshProUGUI emptyText;

    private const string BASE_URL = "https://server.example";
    private IEnumerator loadHistory;

    private void OnEnable()
    {
        // The iterator is kept in a field so that OnDisable can dispose this same instance.
        StartCoroutine(loadHistory = LoadHistory());
    }

    private void OnDisable()
    {
        // the stopped load releases its request; the next enable loads again
        ((System.IDisposable)loadHistory)?.Dispose();
        // An interrupted load never reaches its own SetLoading(false), so the indicator is hidden
        // here.
        SetLoading(false);
    }

    private IEnumerator LoadHistory()
    {
        SetLoading(true);

        using UnityWebRequest www = UnityWebRequest.Get(
            BASE_URL + "/api/sessions/history/"
        );
        www.SetRequestHeader("Authorization",
            "Bearer " + UserSession.Instance.AccessToken);

        yield return www.SendWebRequest();
        // The indicator is hidden for both outcomes, and a failed request leaves the existing rows
        // and empty text as they were.
        SetLoading(false);

        if (www.result == UnityWebRequest.Result.Success)
        {
            // JsonUtility can't read a top-level JSON array, so the body becomes the value of a
            // sessions field: [{"session_code":"X"}] turns into
            // {"sessions":[{"session_code":"X"}]}.
            var wrapper = JsonUtility.FromJson<HistoryWrapper>(
                "{\"sessions\":" + www.downloadHandler.text + "}"
            );

            // Clear old items
            foreach (Transform child in historyContainer)
                Destroy(child.gameObject);

            // Old rows are already queued for destruction here, so an empty result shows only the
            // empty text.
            if (wrapper.sessions == null || wrapper.sessions.Length == 0)
            {
                if (emptyText) emptyText.gameObject.SetActive(true);
                yield break;
            }

            if (emptyText) emptyText.gameObject.SetActive(false);

            foreach (var s in wrapper.sessions)
            {
                var item = Instantiate(historyItemPrefab, historyContainer);
                // The texts come back in hierarchy order, which sets which label gets each value,
                // and a row with fewer than four texts is left as the prefab made it.
                var texts = item.GetComponentsInChildren<TextMeshProUGUI>();

                // Expects 4 TMP texts per row: Date | Project | Code | Players
                if (texts.Length >= 4)
                {
                    texts[0].text = s.created_at;
                    texts[1].text = string.IsNullOrEmpty(s.project_name) ? "—" : s.project_name;
                    texts[2].text = s.session_code;
                    // A missing player_count reads as 0 and shows "0 players", while created_at is
                    // shown as the raw string the server sent.
                    texts[3].text = s.player_count + " players";
                }
            }
        }
    }

    private void SetLoading(bool isLoading)
    {
        if (loadingIndicator) loadingIndicator.SetActive(isLoading);
    }

    [System.Serializable]
    private class HistoryWrapper
    {
        public HistoryItem[] sessions;
    }

    [System.Serializable]
    private class HistoryItem
    {
        public string session_code;
        public string status;
        public string project_name;
        public int player_count;
        public string created_at;
    }
}
