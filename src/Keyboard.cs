using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Keyboard : MonoBehaviour
{
    public TMP_InputField usernameInputField, passwordInputField;

    public GameObject buttonPrefab;


    private readonly string[] _buttons1 = new[]
    {
        "1", "2", "3", "4", "5", "6", "7", "8", "9", "0",
        "A", "Z", "E", "R", "T", "Y", "U", "I", "O", "P",
        "Q", "S", "D", "F", "G", "H", "J", "K", "L", "M"
    };

    private readonly string[] _buttons2 = new[]
    {
        "W", "X", "C", "V", "B", "N"
    };

    private readonly string[] _buttons3 = new[]
    {
        "@", "#", "$", "ç", "!", "?", ":", ";",
        ".", ",", "(", ")", "-", "_", "+", "=", "*", "/", "%"
    };

    private bool _isPasswordFocused;
    private bool _isSpecial;

    private Transform _keyboard1, _keyboard2, _keyboard3;

    void Start()
    {
        _keyboard1 = transform.Find("nums_letters");
        _keyboard2 = transform.Find("letters");
        _keyboard3 = transform.Find("special");

        CreateKeyboard();
    }

    private void CreateKeyboard()
    {
        foreach (var button in _buttons1)
        {
            var go = Instantiate(buttonPrefab, _keyboard1);
            go.GetComponentInChildren<Text>().text = button;
            go.GetComponent<LeanButton>().OnClick.AddListener(() => AddTextToInput(button));
        }

        foreach (var button in _buttons2)
        {
            var go = Instantiate(buttonPrefab, _keyboard2);
            go.GetComponentInChildren<Text>().text = button;
            go.GetComponent<LeanButton>().OnClick.AddListener(() => AddTextToInput(button));
        }

        foreach (var button in _buttons3)
        {
            var go = Instantiate(buttonPrefab, _keyboard3);
            go.GetComponentInChildren<Text>().text = button;
            go.GetComponent<LeanButton>().OnClick.AddListener(() => AddTextToInput(button));
        }

        _keyboard1.gameObject.SetActive(true);
        _keyboard2.gameObject.SetActive(true);
        _keyboard3.gameObject.SetActive(false);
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
        _keyboard1.gameObject.SetActive(!_isSpecial);
        _keyboard2.gameObject.SetActive(!_isSpecial);
        _keyboard3.gameObject.SetActive(_isSpecial);
    }

    public void AddSpace()
    {
        AddTextToInput(" ");
    }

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
        text = text.ToLower();
        if (_isPasswordFocused)
            passwordInputField.text += text;
        else
            usernameInputField.text += text;
    }

}
