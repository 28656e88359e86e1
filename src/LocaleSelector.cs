/*
 * Applies the saved locale index at start, defaulting to 2, and saves each change. Calls made
 * while a change is still pending are ignored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class LocaleSelector : MonoBehaviour
{
    private bool _active;

    void Start()
    {
        int id = PlayerPrefs.GetInt(GameUtility.PlayerPrefKeySettings + "locale", 2);
        ChangeLocale(id);
    }

    public void ChangeLocale(int localeId)
    {
        if (_active) return;
        StartCoroutine(SetLocale(localeId));
    }

    IEnumerator SetLocale(int localeId)
    {
        _active = true;
        yield return LocalizationSettings.InitializationOperation;
        // The id is an index into AvailableLocales after initialization, so it depends on their
        // order.
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[localeId];
        PlayerPrefs.SetInt(GameUtility.PlayerPrefKeySettings + "locale", localeId);
        _active = false;
    }
}
