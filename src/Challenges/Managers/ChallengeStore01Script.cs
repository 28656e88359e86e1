/*
 * Opens one of a fixed list of challenge media files for download through the platform's URL
 * handler, chosen by index. Start and Init only log. Download checks the index against the array
 * bounds and shows an info notification for values out of range; otherwise it opens a URL built
 * from the chosen file name.
 */
using UnityEngine;

namespace Challenges.Managers
{
    public class ChallengeStore01Script : MonoBehaviour
    {
        /// <summary>
        /// Download takes a position in this array, not a file number; the names skip 30, so index
        /// 29 is "31.jpg" and index 45 is "47.jpg".
        /// </summary>
        private readonly string[] _files =
        {
            "01.png",
            "02_2.png",
            "03_2.jpg",
            "04.png",
            "05.png",
            "06.png",
            "07.png",
            "08.png",
            "09.png",
            "10.png",
            "11.png",
            "12.png",
            "13.jpg",
            "14.jpg",
            "15.jpg",
            "16.jpg",
            "17.jpg",
            "18.jpg",
            "19.png",
            "20.png",
            "21.jpg",
            "22.jpg",
            "23.jpg",
            "24.png",
            "25.png",
            "26.png",
            "27.jpg",
            "28.jpg",
            "29.jpeg",
            "31.jpg",
            "32.jpg",
            "33.jpg",
            "34.jpeg",
            "35.jpeg",
            "36.png",
            "37.jpeg",
            "38.jpeg",
            "39.jpeg",
            "40.jpg",
            "41.jpg",
            "42.jpg",
            "43.png",
            "44.png",
            "45.jpg",
            "46.jpg",
            "47.jpg"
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
            // Negative or too-large indexes only show the notification and open nothing.
            if (file < 0 || file >= _files.Length)
            {
                Notification.Show("Le fichier demandé n'existe pas", NotificationType.Info);
                return;
            }

            // The file name is inserted into the query string as it is written in the array.
            Application.OpenURL($"https://studio.example/media/download.php?file=challenges/{_files[file]}");
        }
    }
}
