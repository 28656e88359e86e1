/*
 * Shows a target word and tracks the letters typed toward it. ShowWord must be called first,
 * because it caches the animator and the inner text. AddLetter grows the inner text only while it
 * stays a prefix of the word, IsWordComplete scores it, and DestroyWord hides and removes the
 * object.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Challenges.Scripts
{
    public class WordScript : MonoBehaviour
    {
        private int _wordStateParaHash;
        private Animator _wordAnimator;
        private string _word;
        private GameObject _wordInside;
        private TextMeshProUGUI _wordInsideText;

        public void ShowWord(string word)
        {
            _wordStateParaHash = Animator.StringToHash("WordState");

            _wordAnimator = GetComponent<Animator>();

            _wordAnimator.SetInteger(_wordStateParaHash, 0);

            _wordInside = gameObject.transform.Find("WordInside").gameObject;
            _wordInsideText = _wordInside.GetComponent<TextMeshProUGUI>();

            _word = word;

            gameObject.GetComponent<TextMeshProUGUI>().text = word;
            _wordInsideText.text = "";
        }

        public void ActiveWord()
        {
            _wordAnimator.SetInteger(_wordStateParaHash, 1);
        }

        public bool AddLetter(string letter)
        {
            var newWord = _wordInsideText.text;
            newWord += letter;

            // With word cat and inner text ca, the letter t is kept, while x is rejected and
            // leaves ca unchanged; the comparison is case-sensitive.
            var hasFound = _word.StartsWith(newWord);
            if (hasFound)
            {
                _wordInsideText.text = newWord;
            }

            return hasFound;
        }

        public int IsWordComplete()
        {
            Debug.Log(_wordInsideText.text + @" == " + _word);
            // A full match scores the word's length, so cat gives 3; anything else gives 0.
            return _wordInsideText.text == _word ? _word.Length : 0;
        }

        public IEnumerator DestroyWord()
        {
            _wordAnimator.SetInteger(_wordStateParaHash, 2);

            // Update(0f) applies the state change now instead of on the next frame; the object is
            // destroyed once the hide animation is halfway through.
            _wordAnimator.Update(0f);

            while (!_wordAnimator.GetCurrentAnimatorStateInfo(0).IsName("WordHideAnimation"))
            {
                yield return null;
            }

            while (_wordAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.5f)
            {
                yield return null;
            }

            Destroy(gameObject);
        }
    }
}
