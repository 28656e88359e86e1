/*
 * Loads the competition tracking scene through the GameManager when invoked.
 */
using UnityEngine;

public class TrackingButton : MonoBehaviour
{
    public void OpenTracking()
    {
        GameManager.Instance.LoadScene("CompetitionTrackingScene");
    }
}
