/*
 * Clicks on this object's collider toggle repetition on the scene's Bot.GameController, which
 * Start finds once.
 */
using UnityEngine;

public class Repeat : MonoBehaviour
{
    /* ------------ Private variables ----------- */
    private Bot.GameController _gameController;
    private void Start() => _gameController = FindObjectOfType<Bot.GameController>();
    
    public void OnMouseDown()
    {
        _gameController.ToggleRepetition();
    }
}
