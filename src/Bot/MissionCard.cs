/*
 * Fills one production card from a Mission and wires it to a modal window shared by all cards. An
 * inactive mission gets a grey card that cannot be clicked, with its lock shown, and the method
 * stops there. An active mission gets a cap colour picked from the type string and its name on the
 * cap. It also gets a click handler that writes the name and a description into the modal, rebinds
 * the modal's Play button to this mission and opens the modal. Play stores the mission in
 * GameManager, resets the level index and total time to zero, and loads the online game scene.
 */
using Lean.Gui;
using UnityEngine;
using UnityEngine.UI;

namespace Bot
{
    public class MissionCard : MonoBehaviour
    {
        public void SetMission(Mission mission, string type, GameObject modal, int missionTime)
        {
            Transform cap = transform.Find("Cap");


            // A stored value equal to one of the listed codes is replaced by a number from 7 to
            // 13. Any other value is kept as read, including the 0 that GetInt returns for a
            // missing key.
            int grade = PlayerPrefs.GetInt(PrefsKeys.Keys.grade);
            switch (grade)
            {
                case 9550291:
                    grade = 7;
                    break;
                case 9550292:
                    grade = 8;
                    break;
                case 9550293:
                    grade = 9;
                    break;
                case 9550294:
                    grade = 10;
                    break;
                case 9550391:
                    grade = 11;
                    break;
                case 9550392:
                    grade = 12;
                    break;
                case 9550393:
                    grade = 13;
                    break;
            }

            if (!mission.IsActive)
            {
                // lock the button
                GetComponent<LeanButton>().interactable = false;

                var capImage = cap.GetComponent<Image>();
                capImage.color = new Color(0.75f, 0.75f, 0.75f);

                cap.Find("Lock").gameObject.SetActive(true);
                return;
            }

            GetComponent<LeanButton>().interactable = true;
            cap.Find("Lock").gameObject.SetActive(false);
            var missionName = mission.MissionName;
            // This needs at least one level whose Desc has three or more entries, or it throws.
            // The list scripts skip missions with no levels before calling here.
            var missionDesc = mission.LevelsList[0].Desc[2];
            var image = cap.GetComponent<Image>();
            switch (type)
            {
                case "production1":
                    image.color = new Color(0.58f, 0.76f, 0.34f);
                    break;
                case "production2":
                    image.color = new Color(0.99f, 0.83f, 0.27f);
                    break;
                default:
                    image.color = new Color(0.9f, 0.15f, 0.15f);
                    break;
            }

            // The handler captures missionName, missionDesc and mission as they are now, so the
            // modal shows this card's values whenever it is clicked.
            GetComponent<LeanButton>().OnClick.AddListener(delegate
            {
                modal.transform.Find("Panel/Text").GetComponent<Text>().text = $"{missionName} \n\n{missionDesc}";
                // Clearing first means the shared Play button launches only the mission of the
                // card clicked last, not every card opened before it.
                modal.transform.Find("Panel/Play").GetComponent<LeanButton>().OnClick.RemoveAllListeners();
                modal.transform.Find("Panel/Play").GetComponent<LeanButton>().OnClick.AddListener(
                    delegate
                    {
                        GameManager.Instance.currentMissionData = mission;
                        GameManager.Instance.currentMissionLevelIndex = 0;
                        GameManager.Instance.currentMissionTotalTime = 0;
                        GameManager.Instance.LoadScene("PxBotJrGameScene");
                    });
                modal.GetComponent<LeanWindow>().TurnOn();
            });


            cap.transform.Find("Text").GetComponent<Text>().text = missionName;
        }
    }
}
