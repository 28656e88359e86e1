/*
 * Sets up one mission button from its Mission. An inactive mission gets a grey, locked,
 * non-clickable button with its stars hidden. An active one shows its name, turns green when
 * missionTime is nonzero, and gets a click handler. The handler stores the mission in GameManager,
 * resets the level index and total time, then loads PxBotJrGameScene.
 */
using UnityEngine;
using UnityEngine.UI;
using Lean.Gui;
using UnityEngine.SceneManagement;

namespace Bot
{
public class MissionButton : MonoBehaviour 
{
    public void SetMission(Mission mission, string type, int missionTime)
    {
        var cap = transform.Find("Cap");

        if (!mission.IsActive)
        {
            gameObject.GetComponent<LeanButton>().interactable = false;
            cap.GetComponent<Image>().color = new Color(0.75f, 0.75f, 0.75f);
            cap.Find("Lock").gameObject.SetActive(true);

            cap.Find("Star1").gameObject.SetActive(false);
            cap.Find("Star2").gameObject.SetActive(false);
            cap.Find("Star3").gameObject.SetActive(false);
        }
        else
        {
            gameObject.GetComponent<LeanButton>().interactable = true;
            cap.Find("Lock").gameObject.SetActive(false);
            string text = mission.MissionName;
            // A nonzero time colors the cap and both transition states green, darker for the
            // pressed state.
            if (missionTime != 0)
            {
                cap.GetComponent<Image>().color = new Color(0f, 0.75f, 0f);
                transform.Find("[Normal Transitions]").GetComponent<Lean.Transition.Method.LeanGraphicColor>().Data.Value = new Color(0f, 0.75f, 0f);
                transform.Find("[Down Transitions]").GetComponent<Lean.Transition.Method.LeanGraphicColor>().Data.Value = new Color(0f, 0.5f, 0f);
            }
            // The lambda captures this mission, so each button opens its own mission starting from
            // level 0.
            gameObject.GetComponent<LeanButton>().OnClick.AddListener(() =>
            {
                GameManager.Instance.currentMissionData = mission;
                GameManager.Instance.currentMissionLevelIndex = 0;
                GameManager.Instance.currentMissionTotalTime = 0;
                GameManager.Instance.LoadScene("PxBotJrGameScene");
            });
            cap.transform.Find("Text").GetComponent<Text>().text = text;
        }
    }
}
}
