/*
 * Sets the video player's URL from the one stored by the video tile, with a fixed fallback, and
 * watches playback. Within two frames of the end, it loads the quiz scene when the stored quiz
 * flag is positive, and otherwise goes back one scene.
 */
using UnityEngine.Video;
using UnityEngine;

public class VideoURL : MonoBehaviour
{
    private int _loadQuiz;
    
    public VideoPlayer player;
    
    // Start is called before the first frame update
    private void Start()
    {
        var url=PlayerPrefs.GetString("lormelin_pxjr_prof_global_videoURL","https://pixel-junior.example/app/videos/example.mp4");
        _loadQuiz=PlayerPrefs.GetInt("lormelin_pxjr_prof_global_loadQuiz");
        player.url = url;
    }

    private void Update()
    {
        if (player.frameCount <= 0||
            !(player.frame >= (player.frameCount-2f))) return;
        if (_loadQuiz>0)
        {
            GameManager.Instance.LoadScene("QuizScene");
        }
        else
        {
            GameManager.Instance.PreviousScene(1);
        }
    }
}
