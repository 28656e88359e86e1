/*
 * Opens and closes the side menu by firing its Animator's open or close trigger, and mirrors that
 * state on the GameController's settings button. isOpen flips after each toggle, so the controller
 * receives the state from before the click.
 */
using System.Collections.Generic;
using Bot;
using UnityEngine;
using UnityEngine.UI;

public class SideMenuScript : MonoBehaviour
{
    // Our animator component
    private Animator mAnimator;
    [SerializeField]
    private GameObject _controller;
    private GameController gameController;
    public bool isOpen;

    /* Private variables */
    private bool _isSound = false;
    private bool _isPhantom = false;
    private bool _isTurbo = false;

    private Dictionary<string, Sprite> _imageDictionary;

    // Start is called before the first frame update
    void Start()
    {
        gameController = _controller.GetComponent<GameController>();
        mAnimator = GetComponent<Animator>();
        // Refreshes the settings display once the controller has been fetched from _controller.
        gameController.UpdateSettingsUI();
    }

    // Trigger the correct animation
    public void TriggerSideMenu()
    {
        if (mAnimator != null)
        {
            if (isOpen)
            {
                mAnimator.SetTrigger("TrClose");
            }
            else
            {
                mAnimator.SetTrigger("TrOpen");
            }
            gameController.UpdateSettingsButtonUI(isOpen);
            isOpen = !isOpen;
        }
    }
}
