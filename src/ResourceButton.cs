/*
 * Fills a resource tile from a JSON entry with its title, a cap colour chosen by grade and an icon
 * loaded asynchronously. Only after the icon load finishes does it wire the click, which stores
 * the resource id in PlayerPrefs and opens the resource URL with Application.OpenURL.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class ResourceButton : MonoBehaviour
{
    /* -------- Private variables -------- */
    private bool _sendNewState;
    private string _title = "";
    
    public async void SetResource(JSONNode resource)
    {
        _title = resource["title"];
        
        // Headline
        var capTransform = transform.Find("Cap");
        capTransform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text = _title;
        // Four large grade ids map to 7–10 so that LevelsColors can be indexed by grade minus one:
        // grade 3 uses entry 2, and id 9550293 uses entry 8.
        var levelId = int.Parse(resource["grade"]);
        switch (levelId)
        {
            // Special cases
            case 9550291: levelId = 7; break;
            case 9550292: levelId = 8; break;
            case 9550293: levelId = 9; break;
            case 9550294: levelId = 10; break;
        }
        capTransform.GetComponent<Image>().color = GameUtility.LevelsColors[(levelId- 1)];

        //Image
        var image=capTransform.Find("Image").GetComponent<Image>();
        await GameUtility.LoadImageAsync(
            "Buttons/Resources/",
            resource["icon"],
            image); 
        
        transform.gameObject.GetComponent<Lean.Gui.LeanButton>().OnClick.AddListener(() =>
        {
            PlayerPrefs.SetString("lormelin_pxjr_prof_global_resourceId", resource["id"]);
            LoadResource(resource["url"]);
        });
    }

    private void LoadResource(string resourceUrl)
    {
        Application.OpenURL(resourceUrl);
    }
}
