/*
 * Forwards bot-programming button presses to the scene's GameController, the online counterpart of
 * ButtonActionOffline. Clear tells a single tap from a double tap: a second tap within clickDelta
 * clears every action. Otherwise Update removes the last action once the window expires.
 */
using Bot;
using UnityEngine;

public class ButtonsAction : MonoBehaviour
{
    public float clickDelta = .35f;
    private bool _click;
    private float _clickTime;
    private GameController _gameController;


    private void Start()
    {
        _gameController = FindFirstObjectByType<GameController>();
    }

    private void Update()
    {
        // Fires once per armed tap, because the flag is reset here.
        if (_click && Time.time > _clickTime + clickDelta)
        {
            _gameController.RemoveAction();
            _click = false;
        }
    }

    public void Forward()
    {
        _gameController.AddAction(Action.Forward);
    }

    public void Backward()
    {
        _gameController.AddAction(Action.Backward);
    }

    public void Left()
    {
        _gameController.AddAction(Action.Left);
    }

    public void Right()
    {
        _gameController.AddAction(Action.Right);
    }

    public void Repeat()
    {
        _gameController.ToggleRepetition();
    }

    public void Play()
    {
        _gameController.PerformActions();
    }

    public void Clear()
    {
        // Re-arming on a late tap restarts the window from the current time.
        if (_click && Time.time <= _clickTime + clickDelta)
        {
            _gameController.ClearActions();
            _click = false;
        }
        else
        {
            _click = true;
            _clickTime = Time.time;
        }
    }
}
