/*
 * Builds the online list of guided or discovery missions for the player's selected grade. Start
 * reads the mission type from PlayerPrefs, titles the page and runs GetMissionsList;
 * RefreshChallenges reruns it. GetMissionsList limits the grade toggles to the grades stored in
 * PlayerPrefs and picks and saves the active grade. It then clears the old cards and fetches the
 * missions through GameManager's lormelinApi. HandleMissionsList parses the result into Mission
 * objects and creates a MissionButton card for each mission that has levels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using TMPro;
using UnityEngine;

namespace Bot
{
    public class MissionsListScript : MonoBehaviour
    {
        public GameObject buttonPrefab;
        public Transform canvas;
        public GameObject title;
        public GameObject levelsEmpty;
        private string _type;

        public Transform gradesContainer;

        /// <summary>
        /// Grades from the comma-separated PlayerPrefs string, re-read on every GetMissionsList
        /// run.
        /// </summary>
        private string[] _gradesArray;

        private void Start()
        {
            LoadingScript.Loading("Préparation de la page...", this);
            _type = PlayerPrefs.GetString(PrefsKeys.Keys.missionType);
            var missionTitle = _type switch
            {
                "guided" => "Activité encadrée",
                "discover" => "Activité de découverte",
                _ => ""
            };

            if (missionTitle == "") GameManager.Instance.LoadHome();
            title.GetComponent<TextMeshProUGUI>().text = missionTitle;

            StartCoroutine(GetMissionsList());
        }

        public void RefreshChallenges()
        {
            StartCoroutine(GetMissionsList());
        }

        private IEnumerator GetMissionsList()
        {
            LoadingScript.Loading("Chargement des missions...", this);

            string gradesString = PlayerPrefs.GetString(PrefsKeys.Keys.grade);
            _gradesArray = gradesString.Split(',');
            // GetInt gives 0 when the key is missing, and the loop below replaces that unless 0
            // appears in the grade list.
            int activeGrade = PlayerPrefs.GetInt(PrefsKeys.Keys.activeGrade);
            // Example with grades "3,5", stored grade 0, and children grade_3, grade_5 and
            // grade_9. grade_3 is listed while 0 is not, so the active grade becomes 3 and that
            // toggle turns on. grade_5 is listed and 3 is too, so 3 is kept and grade_5 turns off.
            // grade_9 is not listed, so it is hidden and off. int.Parse throws if the chosen
            // suffix is not numeric.
            foreach (Transform child in gradesContainer)
            {
                var level = child.name.Replace("grade_", "");
                if (!_gradesArray.Contains(level))
                {
                    child.gameObject.SetActive(false);
                }
                else if (!_gradesArray.Contains(activeGrade.ToString()))
                {
                    activeGrade = int.Parse(level);
                }

                child.GetComponent<Lean.Gui.LeanToggle>().On = level == activeGrade.ToString();
            }

            // Saved so the next page open and RefreshChallenges start from the same grade.
            PlayerPrefs.SetInt(PrefsKeys.Keys.activeGrade, activeGrade);

            // Existing cards are destroyed so each refresh shows only the newly fetched list.
            foreach (Transform child in canvas)
            {
                Destroy(child.gameObject);
            }


            // Passes showLoading: false. The message opened above is closed by HandleMissionsList
            // through StopLoading.
            yield return GameManager.Instance.lormelinApi.GetData($"bot/missions/{_type}/{activeGrade}",
                HandleMissionsList, showLoading: false);
        }

        private void HandleMissionsList(JSONNode result)
        {
            // The placeholder stays visible unless at least one mission produces a card below.
            levelsEmpty.SetActive(true);
            if (result.Count == 0)
            {
                LoadingScript.StopLoading();
                return;
            }

            try
            {
                var missionsList = new List<Mission>();
                foreach (KeyValuePair<string, JSONNode> missionKvp in result)
                {
                    Debug.Log(missionKvp);
                    var levelsJsons = missionKvp.Value["levels"].AsArray;
                    // The stars array is wrapped as {"values": ...} because JsonUtility only reads
                    // objects, not a top-level array.
                    var intWrapper = JsonUtility.FromJson<ListOfInts>("{\"values\":" + missionKvp.Value["stars"].Value + "}");
                    var mission = new Mission
                    {
                        MissionId = missionKvp.Value["mission_id"].Value,
                        MissionName = missionKvp.Value["title"].Value,
                        IsActive = missionKvp.Value["isActive"].AsInt == 1,
                        LevelsList = new List<Level>(),
                        Stars = intWrapper.values
                    };
                    for (int j = 0; j < levelsJsons.Count; j++)
                    {
                        // level_package is a nested JSON string. Enum.Parse throws for an unknown
                        // direction name, which jumps to the catch and stops all remaining
                        // missions.
                        var wrapper = JsonUtility.FromJson<LevelWrapper>(levelsJsons[j]["level_package"].Value);

                        Level level = new Level
                        {
                            LevelId = wrapper.LevelId,
                            LevelName = wrapper.LevelName,
                            MapRows = wrapper.MapRows,
                            MapCols = wrapper.MapCols,
                            DragRobot = wrapper.DragRobot,
                            StartRow = wrapper.StartRow,
                            StartCol = wrapper.StartCol,
                            StartDir = (Direction)Enum.Parse(typeof(Direction), wrapper.StartDir),
                            EndRow = wrapper.EndRow,
                            EndCol = wrapper.EndCol,
                            Desc = wrapper.Desc,
                            MapElements = wrapper.MapElements,
                            MapSquares = wrapper.MapSquares,
                            MapExtra = wrapper.MapExtra,
                            MapColor = wrapper.MapColor
                        };
                        mission.LevelsList.Add(level);
                    }

                    // we don't display empty missions
                    if (mission.LevelsList.Count == 0) continue;

                    var instance = Instantiate(buttonPrefab, canvas);
                    // The card's time is read from GameUtility.TempStorage by mission id.
                    var time = GameUtility.TempStorage.Get<int>(mission.MissionId);

                    instance.GetComponent<MissionButton>().SetMission(mission, _type, time);

                    missionsList.Add(mission);
                }

                if (missionsList.Count > 0)
                {
                    levelsEmpty.SetActive(false);
                }
            }
            catch (Exception ex)
            {
                // An exception leaves any cards already created in place and skips the placeholder
                // check.
                Debug.LogError($"Failed to parse data from server. Error: {ex.Message}");
            }

            LoadingScript.StopLoading();
        }
    }
}
