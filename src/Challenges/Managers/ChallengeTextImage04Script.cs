/*
 * Lets the player open the single challenge animation file through the platform's URL handler;
 * only index 0 is accepted, and any other index shows an info notification.
 */
using UnityEngine;

namespace Challenges.Managers
{
    public class ChallengeTextImage04Script : MonoBehaviour
    {
        private readonly string[] _files =
        {
            "chat-scratch.gif",
        };

        private void Start()
        {
            Debug.Log("ChallengeTextImage04Script Start");
        }

        public void Init()
        {
            Debug.Log("ChallengeTextImage04Script Init");
        }

        public void Download(int file)
        {
            if (file < 0 || file >= _files.Length)
            {
                Notification.Show("Le fichier demandé n'existe pas", NotificationType.Info);
                return;
            }

            // With one entry, index 0 always opens "chat-scratch.gif".
            Application.OpenURL($"https://studio.example/media/download.php?file=challenges/{_files[file]}");
        }
    }
}
