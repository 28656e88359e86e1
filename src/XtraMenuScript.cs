/*
 * Backs the menu buttons: home, back (also on Escape), logout, quit confirmation and quit, a
 * coming-soon notice and scene reload, all passed on to GameManager, the API class or Unity. Start
 * turns off screen sleep.
 */
using Lean.Gui;
using UnityEngine;

public class XtraMenuScript: MonoBehaviour {

    private void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) GoBack();
    }

    public void GoHome()
    {
        GameManager.Instance.LoadHome();
    }

    public void GoBack()
    {
        GameManager.Instance.PreviousScene(1);
    }

    public void LogOut()
    {
        LormelinApi.LogOut(nameof(XtraMenuScript) + "." + nameof(LogOut));
    }

    public static void ConfirmQuitTheGame()
    {
        // The quit window is found by the path Settings_Help/Canvas/Modal (Quit), so renaming any
        // of those objects breaks this lookup.
        var modal = GameObject.Find("Settings_Help").transform.Find("Canvas").Find("Modal (Quit)").GetComponent<LeanWindow>();
        modal.TurnOn();
    }

    public void QuitTheGame()
    {
        Application.Quit();
    }
    
    public void LoadMessages()
    {
        Notification.Show("Cette fonctionnalité sera disponible très bientôt !");
    }

    public void ReloadScene()
    {
        GameManager.ReloadScene();
    }
}
