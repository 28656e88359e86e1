using Lean.Gui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

public class SessionTests
{
    private static Login LoginScene(World world)
    {
        HomeScript home = null;
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "MainMenuScene") home = Start.MainMenu(); };
        Login login = null;
        Engine.Build(() => login = Start.LoginScene());
        Engine.Frame();
        return login;
    }

    [Fact]
    public void RightPasswordOpensTheMainMenuWithTheSessionStored()
    {
        using var world = new World("LoginScene", loggedIn: false);
        var login = LoginScene(world);
        login.loginInput.text = "prof@ecole.example";
        login.passwordInput.text = "secret";
        Pointer.Click(GameObject.Find("Login/LoginButton"));
        Assert.True(Engine.RunUntil(() => World.Scene == "MainMenuScene", 10));
        Assert.Equal("Connexion réussie.", World.Notice);
        Assert.Equal("demo-token", PlayerPrefs.GetString("lormelin_pxjr_prof_global_token"));
        Assert.Equal("1,2", PlayerPrefs.GetString("lormelin_pxjr_prof_global_grade"));
        World.Settle();
        Assert.Equal("Bienvenue \nClaire Martin", GameObject.Find("Home/Username").GetComponent<TMPro.TextMeshProUGUI>().text);
    }
}
