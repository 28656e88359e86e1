/*
 * Sets up one entry in the challenge list by showing its title and choosing what a click does from
 * the challenge data. If the challenge's scene or manager type cannot be found, the button only
 * shows a warning. Otherwise the thumbnail is loaded, and the button either warns that the
 * challenge is PC-only when running on a phone, or stores the challenge in GameManager and loads
 * its scene, where ChallengeInit reads it back.
 */
using Lean.Gui;
using UnityEngine;
using UnityEngine.UI;

namespace Challenges.Scripts
{
    public class ChallengeButton : MonoBehaviour
    {
        private string _title = "";
        private bool _sendNewState;

        public async void SetChallenge(ChallengeBase challenge)
        {
            _title = challenge.ChallengeName;

            var cap = transform.Find("Cap");

            cap.Find("Title").Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text = _title;

            // Checked before the thumbnail load, so an invalid entry keeps the default image and
            // returns at once.
            if (IsChallengeInvalid(challenge.SceneName, challenge.ScriptName))
            {
                gameObject.GetComponent<LeanButton>().OnClick.AddListener(() =>
                {
                    Notification.Show("Pour jouer à ce défi, veuillez mettre à jour Pixel Junior.",
                        NotificationType.Warning, 750f);
                });
                return;
            }

            var image = cap.GetComponent<Image>();
            // Because the method is async void, the click actions below are added only after this
            // await finishes, and the button does nothing until the image has loaded.
            await GameUtility.LoadImageAsync("Challenges/thumbs/", challenge.ChallengeIcon, image, "");

            if (challenge.OnlyPC && GameUtility.IsPhone())
            {
                cap.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.75f);

                gameObject.GetComponent<LeanButton>().OnClick.AddListener(() =>
                {
                    Notification.Show("Ce défi est disponible uniquement sur ordinateur.", NotificationType.Warning, 0f);
                });
            }
            else
            {
                gameObject.GetComponent<LeanButton>().OnClick.AddListener(() =>
                {
                    GameManager.Instance.CurrentChallengeData = challenge;
                    GameManager.Instance.LoadScene(challenge.SceneName);
                });
            }
        }

        /// <summary>
        /// The type is looked up by the unqualified name Challenges.Managers.{scriptName}, the same
        /// form ChallengeInit uses to add the component.
        /// </summary>
        private static bool IsChallengeInvalid(string sceneName, string scriptName)
        {
            return string.IsNullOrEmpty(sceneName) || string.IsNullOrEmpty(scriptName) ||
                   !GameUtility.SceneExists(sceneName) || System.Type.GetType($"Challenges.Managers.{scriptName}") == null;
        }
    }
}
