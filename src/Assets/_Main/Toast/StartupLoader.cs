/*
 * Plays a splash video from StreamingAssets and switches to the "Main" scene when the video
 * reaches its end or when any key is pressed, whichever comes first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using System.Collections;
using System.IO;

public class StartupLoader : MonoBehaviour {
    [SerializeField] private VideoPlayer videoPlayer;

    void Start() {
        videoPlayer.url = Path.Combine(Application.streamingAssetsPath, "logo_animation_small.mp4");
        videoPlayer.Play();
        videoPlayer.loopPointReached += OnSplashFinished;
    }
    
    IEnumerator LoadMainScene() {
        yield return new WaitForSeconds(1f);
        
        var op = SceneManager.LoadSceneAsync("Main");
        while (!op.isDone)
            yield return null;
    }

    void Update() {
        // Because this check runs every frame, a key press skips the rest of the video.
        if (Input.anyKeyDown) {
            SceneManager.LoadScene("Main");
        }
    }
    
    void OnSplashFinished(VideoPlayer vp) {
        SceneManager.LoadScene("Main");
    }
}
