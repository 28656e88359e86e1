/*
 * Plays a challenge video chosen by index. Play checks the index against the array, maps it to a
 * numeric media id and starts PlayVideo, which asks the game's API for that video's URL. When the
 * reply is not empty, the URL and a quiz flag of 0 are saved in PlayerPrefs before "VideoScene" is
 * loaded.
 */
using System.Collections;
using UnityEngine;

namespace Challenges.Managers
{
    public class ChallengeVideo01Script : MonoBehaviour
    {
        /// <summary>
        /// Media ids sent in the request; Play's index selects one, so index 0 sends 150.
        /// </summary>
        private readonly int[] _files =
        {
            150,
        };

        private void Start()
        {
            Debug.Log("ChallengeVideo01Script Start");
        }

        public void Init()
        {
            Debug.Log("ChallengeVideo01Script Init");
        }

        public void Play(int file)
        {
            // Out-of-range indexes show the notification and send no request.
            if (file < 0 || file >= _files.Length)
            {
                Notification.Show("La video demandé n'existe pas", NotificationType.Info);
                return;
            }

            StartCoroutine(PlayVideo(_files[file]));
        }

        private IEnumerator PlayVideo(int file)
        {
            // Index 0 requests "mediaUrl/video/150"; the callback runs with the reply node.
            yield return GameManager.Instance.lormelinApi.GetData("mediaUrl/video/" + file, (SimpleJSON.JSONNode videoUrl) =>
            {
                // The reply node is compared as a string; an empty reply shows the notification
                // and leaves the current scene.
                if (string.IsNullOrEmpty(videoUrl))
                {
                    Notification.Show("La video demandé n'existe pas", NotificationType.Info);
                    return;
                }
                // The URL and the quiz flag are both written before the scene change.
                PlayerPrefs.SetString("lormelin_pxjr_prof_global_videoURL", videoUrl);
                PlayerPrefs.SetInt("lormelin_pxjr_prof_global_loadQuiz", 0);
                GameManager.Instance.LoadScene("VideoScene");
            }, false, true, true);
        }
    }
}
