/*
 * Lets the player open one of four challenge image files by array index through the platform's URL
 * handler; indexes outside 0 to 3 only show an info notification.
 */
using UnityEngine;

namespace Challenges.Managers
{
    public class ChallengeTextImage01Script : MonoBehaviour
    {
        private readonly string[] _files =
        {
            "01.jpeg",
            "02.png",
            "03.jpg",
            "04.jpg",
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

            // Index 0 opens "01.jpeg" and index 3 opens "04.jpg".
            Application.OpenURL($"https://studio.example/media/download.php?file=challenges/{_files[file]}");
        }
    }
}
