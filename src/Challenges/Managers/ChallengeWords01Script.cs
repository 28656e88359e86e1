/*
 * Runs a typing game: words from one of two lists appear on up to four balloons, and typed letters
 * are matched against the first balloon. Init must run before StartGame so the score label is
 * found. StartGame fills the word pool and spawns balloons. Update forwards key presses while the
 * game runs, and each finished word adds its points, is destroyed and triggers a refill. The pool
 * of unused words is shared state: it shrinks as words are placed and is topped up when it falls
 * below four. GameOver stops input and returns the score.
 */
using System;
using System.Collections;
using System.Linq;
using Challenges.Scripts;
using TMPro;
using UnityEngine;

namespace Challenges.Managers
{
    public class ChallengeWords01Script : MonoBehaviour
    {
        public GameObject balloonPrefab;
        public Transform balloonsHolder;

        private WordScript _wordScript;
        private TextMeshProUGUI _scoreText;
        private bool _isGameRunning;
        private GameObject _activeWord;
        private string[] _activeGroup;

        private int Score { get; set; }

        /// <summary>
        /// Upper bound on balloons under the holder at once; AddWords stops spawning when this
        /// count is reached.
        /// </summary>
        private readonly int _maxWords = 4;

        private readonly string[] _group1 =
        {
            "lune", "chat", "sol", "pied", "eau", "jour", "nez", "fou", "papa", "maman", "ciel", "ami", "gris",
            "roue", "joli", "bateau", "souris", "faim", "lait", "main", "soleil", "vent", "livre", "pomme", "nuit",
            "mur", "clou", "train", "pain", "fil", "fleur", "bleu", "loup", "porte", "bon", "chaton", "sel", "coin",
            "lion", "chien", "plat", "poire", "fils", "sucre", "ballon", "fouet", "noir", "chou", "grand", "petit",
            "jeu", "vrai", "coup", "pluie", "lit", "noix", "rond", "patte", "poisson", "camion", "bras", "riz",
            "feu", "coq", "miel", "poule", "sac", "jupe", "os", "cou", "pas", "paix", "glace", "mer", "bain",
            "croc", "foin", "cave", "fer", "herbe"
        };

        private readonly string[] _group2 =
        {
            "plage", "canard", "ecole", "bouche", "arbre", "manger", "table", "velo", "pompe", "mare", "chaise",
            "lumiere", "froid", "chaud", "calme", "gomme", "genou", "trottoir", "echelle", "aile", "chapeau",
            "feuille", "fromage", "voiture", "bois", "cheveux", "sourire", "matin", "chemise", "veste", "neige",
            "moulin", "cheval", "rocher", "valise", "cartable", "tasse", "panier", "fraise", "lunettes", "goutte",
            "vache", "poulet", "salade", "fille", "garcon", "grenouille", "lapin", "couteau", "fourche", "gateau",
            "maison", "pierre", "colline", "vague", "carotte", "eclair", "balle", "port", "saison", "eponge",
            "voile", "chaussure", "chocolat", "hiver", "oiseau", "grenier", "verre", "clavier", "stylo"
        };

        private void Start()
        {
            Debug.Log("ChallengeWords01Script Start");
        }

        private void Update()
        {
            if (!_isGameRunning) return;

            if (Input.anyKeyDown)
            {
                TheLetterPressed();
            }
        }

        /// <summary>
        /// Finds the score label by object names; if either lookup fails it logs and returns before
        /// assigning _scoreText, so the label stays unset.
        /// </summary>
        public void Init()
        {
            var canvas = GameObject.Find("TheCanvas");
            if (canvas == null)
            {
                Debug.LogError("Canvas not found");
                return;
            }

            var scoreTransform = canvas.transform.Find("Score");
            if (scoreTransform == null)
            {
                Debug.LogError("Score object not found in Canvas");
                return;
            }

            _scoreText = scoreTransform.GetComponent<TextMeshProUGUI>();
            Score = 0;
            _scoreText.text = "Score : " + Score;
        }

        public void StartGame()
        {
            _isGameRunning = true;
            CreateGroup();
            AddWords();
        }

        private void CreateGroup()
        {
            // Four or more unused words count as enough, so the pool is only rebuilt when it is
            // nearly empty.
            if (_activeGroup != null && _activeGroup.Length >= 4) return;

            double pix = GameManager.Instance.CurrentChallengeData.Pix;
            // A Pix above 1 limits the words to the first list; otherwise both lists are pooled,
            // so Pix 1 gives the first list followed by the second.
            var source = pix > 1d ? _group1 : _group1.Concat(_group2).ToArray();
            // The fresh source list goes first and leftover words are appended after it, so 2
            // leftovers end up at the tail.
            _activeGroup = source.Concat(_activeGroup ?? Array.Empty<string>()).ToArray();
        }

        private void AddWords()
        {
            // Returns early until StartGame has run CreateGroup at least once.
            if (_activeGroup == null) return;

            CreateGroup();

            var random = new System.Random();
            // Spawns one balloon per pass until the holder has four children or the pool is empty;
            // every copy of a placed word is removed from the pool, so it is not drawn again
            // before a rebuild.
            while (balloonsHolder.childCount < _maxWords && _activeGroup.Length != 0)
            {
                int index = random.Next(_activeGroup.Length);
                string word = _activeGroup[index];
                Instantiate(balloonPrefab, balloonsHolder).GetComponent<WordScript>().ShowWord(word);
                _activeGroup = _activeGroup.Where(w => w != word).ToArray();
            }

            // The holder's first child becomes the word that receives typed letters.
            if (balloonsHolder.childCount > 0)
            {
                _activeWord = balloonsHolder.transform.GetChild(0).gameObject;
                _activeWord.GetComponent<WordScript>().ActiveWord();
            }
        }

        private void TheLetterPressed()
        {
            if (!_isGameRunning || _activeWord == null) return;

            // Only the first character typed this frame is used, lowercased to match the lowercase
            // word lists.
            string input = Input.inputString.ToLower();
            if (string.IsNullOrEmpty(input)) return;

            string letter = input[0].ToString();
            // A rejected letter plays the error sound and changes nothing else.
            if (!_activeWord.GetComponent<WordScript>().AddLetter(letter))
            {
                AudioManager.Instance.PlaySound("BadSFX");
                return;
            }

            int points = _activeWord.GetComponent<WordScript>().IsWordComplete();
            // Zero points means the word is not finished yet.
            if (points == 0) return;

            AudioManager.Instance.PlaySound("GreatSFX");
            Score += points;
            _scoreText.text = "Score : " + Score;
            StartCoroutine(DestroyWordAndAddWords());
        }

        private IEnumerator DestroyWordAndAddWords()
        {
            // Waits for the word's own removal coroutine and then a quarter second before
            // refilling and picking the next active word.
            yield return StartCoroutine(_activeWord.GetComponent<WordScript>().DestroyWord());
            yield return new WaitForSeconds(0.25f);
            AddWords();
        }

        public int GameOver()
        {
            // Only stops reading keys; the balloons stay in the holder.
            _isGameRunning = false;
            return Score;
        }
    }
}
