/*
 * Lets the player open one of eleven challenge image files by array index through the platform's
 * URL handler; indexes outside 0 to 10 only show an info notification.
 */
using UnityEngine;

namespace Challenges.Managers
{
    public class ChallengeTextImage03Script : MonoBehaviour
    {
        private readonly string[] _files =
        {
            "48.jpg",
            "49.jpg",
            "50.jpg",
            "51.jpg",
            "52.jpg",
            "53.jpg",
            "54.jpg",
            "55.jpg",
            "56.png",
            "57.jpg",
            "58.jpg",
        };

        private void Start()
        {
            Debug.Log("ChallengeTextImage01Script Start");
        }

        public void Init()
        {
            Debug.Log("ChallengeTextImage01Script Init");
        }

        public void Download(int file)
        {
            if (file < 0 || file >= _files.Length)
            {
                Notification.Show("Le fichier demandé n'existe pas", NotificationType.Info);
                return;
            }

            // The index is offset from the file names: index 0 opens "48.jpg" and index 10 opens
            // "58.jpg".
            Application.OpenURL($"https://studio.example/media/download.php?file=challenges/{_files[file]}");
        }
    }
}
