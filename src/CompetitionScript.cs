/*
 * Forwards a competition page key to GameManager.LoadSceneCompetition, which saves the key and
 * maps it to a scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CompetitionScript : MonoBehaviour
{
    public void LoadCompetitionScene(string sceneName)
    {
        GameManager.Instance.LoadSceneCompetition(sceneName);
    }
}
