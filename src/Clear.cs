/*
 * Clears the GameController's action list on a double click on this object's collider. A lone
 * click removes just the last action after clickDelta seconds. Update performs that delayed
 * removal, and OnMouseDown decides whether the second click fell inside the window.
 */
using Bot;
using UnityEngine;

public class Clear : MonoBehaviour
{
    public float clickDelta = .35f;
    private GameController _gameController;
    private bool click;

    private float clickTime;

    // Start is called before the first frame update
    private void Start()
    {
        _gameController = FindObjectOfType<GameController>();
    }

    // Update is called once per frame
    private void Update()
    {
        if (click && Time.time > clickTime + clickDelta)
        {
            _gameController.RemoveAction();
            click = false;
        }
    }

    public void OnMouseDown()
    {
        // Example: clicks at 5.0 and 5.3 with delta 0.35 clear everything; a lone click at 5.0
        // removes one action just after 5.35.
        if (click && Time.time <= clickTime + clickDelta)
        {
            _gameController.ClearActions();
            click = false;
        }
        else
        {
            click = true;
            clickTime = Time.time;
        }
    }
}
