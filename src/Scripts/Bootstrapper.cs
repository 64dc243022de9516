/*
 * After the first scene loads, Unity calls Bootstrap. When UserSession.Instance is null, it
 * creates one persistent "Managers" object that carries the session, auth, join, websocket and
 * game mode components, and then makes sure a persistent AudioManager object exists.
 */
using UnityEngine;

public class Bootstrapper : MonoBehaviour
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Bootstrap()
    {
        if (UserSession.Instance == null)
        {
            GameObject managers = new GameObject("Managers");
            managers.AddComponent<UserSession>();
            managers.AddComponent<AuthManager>();
            managers.AddComponent<SessionManager>();
            managers.AddComponent<SessionSettings>();
            managers.AddComponent<PlayerJoinManager>();
            managers.AddComponent<SessionWebSocket>();
            managers.AddComponent<GameModeManager>();
            DontDestroyOnLoad(managers);

            // An existing object named AudioManager is reused rather than duplicated. Only a newly
            // created one gets the component, and its children are also marked to survive scene
            // loads.
            GameObject audioManager = GameObject.Find("AudioManager");
            if (audioManager == null)
            {
                audioManager = new GameObject("AudioManager");
                audioManager.AddComponent<AudioManager>();
                DontDestroyOnLoad(audioManager);
            }
            foreach (Transform child in audioManager.transform)
            {
                DontDestroyOnLoad(child.gameObject);
            }
        }
    }
}
