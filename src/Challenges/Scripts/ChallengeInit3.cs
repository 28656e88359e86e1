/*
 * Prepares a challenge scene whose buttons each send the manager a Play message carrying their
 * position in downloadButtons. Start goes back to the previous scene when there is no challenge
 * data or a PC-only challenge is opened on a phone. Otherwise PrepareChallenge adds the manager
 * named by ScriptName, sends it Init and wires the buttons, and ShowDescription opens the
 * description modal.
 */
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Challenges.Scripts
{
    public class ChallengeInit3 : MonoBehaviour
    {
        public TextMeshProUGUI challengeName;
        public TextMeshProUGUI challengeDesc;
        public GameObject challengeDescModal;
        public GameObject startButton;

        public GameObject[] downloadButtons;

        private Component _theScript;

        private void Start()
        {
            if (GameManager.Instance.CurrentChallengeData == null
                || GameManager.Instance.CurrentChallengeData.OnlyPC && GameUtility.IsPhone())
            {
                Debug.Log(GameManager.Instance.CurrentChallengeData == null
                    ? "No challenge data found"
                    : "This challenge is only available on PC");
                GameManager.Instance.PreviousScene(1);
                return;
            }

            PrepareChallenge();
            ShowDescription();
        }

        private void PrepareChallenge()
        {
            challengeName.text = GameManager.Instance.CurrentChallengeData.ChallengeName;
            challengeDesc.text = GameManager.Instance.CurrentChallengeData.Desc;

            startButton.GetComponent<LeanButton>().interactable = false;
            startButton.transform.Find("Cap").GetComponent<Image>().color = new Color(0.03f, 0.58f, 0.96f, 0.75f);

            // If ScriptName names no type, the buttons receive no listeners and only an error is
            // logged.
            var type = System.Type.GetType("Challenges.Managers." + GameManager.Instance.CurrentChallengeData.ScriptName);

            if (type != null)
            {
                _theScript = gameObject.AddComponent(type);

                _theScript.SendMessage("Init");

                var index = 0;
                foreach (var downloadButton in downloadButtons)
                {
                    // Each listener keeps its own copy of the index, so button 0 sends Play with 0
                    // and button 2 sends Play with 2.
                    var i = index;
                    downloadButton.GetComponent<LeanButton>().OnClick.AddListener(() =>
                    {
                        _theScript.SendMessage("Play", i);
                    });
                    index++;
                }
            }
            else
            {
                Debug.LogError("Script type not found: " + GameManager.Instance.CurrentChallengeData.ScriptName);
            }
        }


        private void ShowDescription()
        {
            // show description with animation
            challengeDescModal.GetComponent<LeanWindow>().TurnOn();

            // hide description with animation
            startButton.GetComponent<LeanButton>().OnClick.AddListener(() =>
            {
                challengeDescModal.GetComponent<LeanWindow>().TurnOff();
            });

            // enable start button
            startButton.GetComponent<LeanButton>().interactable = true;
            startButton.transform.Find("Cap").GetComponent<Image>().color = new Color(0.03f, 0.58f, 0.96f, 1f);
        }
    }
}
