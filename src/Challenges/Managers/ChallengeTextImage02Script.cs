/*
 * Lets the player open one of two background image files by array index through the platform's URL
 * handler; indexes other than 0 or 1 only show an info notification.
 */
using UnityEngine;

namespace Challenges.Managers
{
    public class ChallengeTextImage02Script : MonoBehaviour
    {
        private readonly string[] _files =
        {
            "arrière_plan.png",
            "arrière_plan2.png",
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

            // The file name, including its accented letter, is inserted into the query string as
            // it is written in the array.
            Application.OpenURL($"https://studio.example/media/download.php?file=challenges/{_files[file]}");
        }
    }
}
