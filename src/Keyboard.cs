/*
 * Builds an on-screen keyboard at start from three key lists and types into either a username
 * field or a password field. The Select methods, wired to the fields, decide which field receives
 * keys. ToggleSpecial swaps the letter panels for the symbol panel. Every key, letters included,
 * is typed in lower case.
 */
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Keyboard : MonoBehaviour
{
    public TMP_InputField usernameInputField, passwordInputField;

    public GameObject buttonPrefab;


    /// <summary>
    /// Keys for the top panels. Each entry becomes one button and is also the text that button
    /// types.
    /// </summary>
    private readonly string[] _numsLettersButtons = new[]
    {
        "1", "2", "3", "4", "5", "6", "7", "8", "9", "0",
        "A", "Z", "E", "R", "T", "Y", "U", "I", "O", "P",
        "Q", "S", "D", "F", "G", "H", "J", "K", "L", "M"
    };

    private readonly string[] _lettersButtons = new[]
    {
        "W", "X", "C", "V", "B", "N"
    };

    private readonly string[] _specialButtons = new[]
    {
        "@", "#", "$", "ç", "!", "?", ":", ";",
        ".", ",", "(", ")", "-", "_", "+", "=", "*", "/", "%"
    };

    /// <summary>
    /// False by default, so keys go to the username field until the password field reports focus.
    /// </summary>
    private bool _isPasswordFocused;
    private bool _isSpecial;

    private Transform _numsLettersKeyboard, _lettersKeyboard, _specialKeyboard;

    void Start()
    {
        _numsLettersKeyboard = transform.Find("nums_letters");
        _lettersKeyboard = transform.Find("letters");
        _specialKeyboard = transform.Find("special");

        CreateKeyboard();
    }

    private void CreateKeyboard()
    {
        foreach (var button in _numsLettersButtons)
        {
            var go = Instantiate(buttonPrefab, _numsLettersKeyboard);
            go.GetComponentInChildren<Text>().text = button;
            // The lambda captures this pass's label, so each button types its own key.
            go.GetComponent<LeanButton>().OnClick.AddListener(() => AddTextToInput(button));
        }

        foreach (var button in _lettersButtons)
        {
            var go = Instantiate(buttonPrefab, _lettersKeyboard);
            go.GetComponentInChildren<Text>().text = button;
            go.GetComponent<LeanButton>().OnClick.AddListener(() => AddTextToInput(button));
        }

        foreach (var button in _specialButtons)
        {
            var go = Instantiate(buttonPrefab, _specialKeyboard);
            go.GetComponentInChildren<Text>().text = button;
            go.GetComponent<LeanButton>().OnClick.AddListener(() => AddTextToInput(button));
        }

        // The letter panels start visible, matching _isSpecial starting as false.
        _numsLettersKeyboard.gameObject.SetActive(true);
        _lettersKeyboard.gameObject.SetActive(true);
        _specialKeyboard.gameObject.SetActive(false);
    }

    public void SelectUsernameInputField()
    {
        _isPasswordFocused = false;
    }

    public void SelectPasswordInputField()
    {
        _isPasswordFocused = true;
    }

    public void ToggleSpecial()
    {
        _isSpecial = !_isSpecial;
        _numsLettersKeyboard.gameObject.SetActive(!_isSpecial);
        _lettersKeyboard.gameObject.SetActive(!_isSpecial);
        _specialKeyboard.gameObject.SetActive(_isSpecial);
    }

    public void AddSpace()
    {
        AddTextToInput(" ");
    }

    /// <summary>
    /// Removes the last character of the focused field. An empty field is left as it is.
    /// </summary>
    public void Delete()
    {
        if (_isPasswordFocused)
        {
            if (passwordInputField.text.Length > 0)
                passwordInputField.text = passwordInputField.text[..^1];
        }
        else
        {
            if (usernameInputField.text.Length > 0)
                usernameInputField.text = usernameInputField.text[..^1];
        }
    }

    private void AddTextToInput(string text)
    {
        // Lower-cases every key, so "A" types "a". Symbols such as "@" are unchanged.
        text = text.ToLower();
        if (_isPasswordFocused)
            passwordInputField.text += text;
        else
            usernameInputField.text += text;
    }

}
