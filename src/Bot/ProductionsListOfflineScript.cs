/*
 * Builds the offline list of production missions for one grade from locally stored data and shows
 * them as cards that open a shared modal. Start reads the production type from PlayerPrefs, sets
 * the title and the modal's backing colour, then runs GetMissionsList. RefreshChallenges reruns it
 * for a given grade. GetMissionsList marks the grade toggle, clears old cards and requests data
 * through LormelinApi.GetDataLocally. HandleMissionsList parses each mission and hands it, the
 * modal and its time to a MissionCardOffline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Bot
{
    public class ProductionsListOfflineScript : MonoBehaviour
    {
        public GameObject buttonPrefab;
        public Transform canvas;
        public GameObject title;
        public GameObject modal;
        public GameObject levelsEmpty;
        private string _type;

        public Transform gradesContainer;

        private void Start()
        {
            LoadingScript.Loading("Préparation de la page...", this);
            _type = PlayerPrefs.GetString(PrefsKeys.Keys.missionType);
            var missionTitle = _type switch
            {
                "production1" => "Production 1",
                "production2" => "Production 2",
                "production3" => "Production 3",
                _ => ""
            };

            // The backing colour matches the card colours for the same type: green for
            // production1, yellow for production2, and red for production3 or any other value.
            modal.transform.Find("Panel/BackingColor").GetComponent<Image>().color = _type switch
            {
                "production1" => new Color(0.58f, 0.76f, 0.34f),
                "production2" => new Color(0.99f, 0.83f, 0.27f),
                _ => new Color(0.9f, 0.15f, 0.15f),
            };


            if (missionTitle == "") GameManager.Instance.LoadHome();
            title.GetComponent<TextMeshProUGUI>().text = missionTitle;

            StartCoroutine(GetMissionsList());
        }

        public void RefreshChallenges(string activeGrade)
        {
            StartCoroutine(GetMissionsList(activeGrade));
        }

        private IEnumerator GetMissionsList(string activeGrade = "")
        {
            LoadingScript.Loading("Chargement des missions...", this);


            // Inactive toggles are skipped. When no grade is passed, the first active toggle's
            // suffix is used, for example "" with active grade_A then grade_B gives "A", so only A
            // is switched on.
            foreach (Transform child in gradesContainer)
            {
                if (!child.gameObject.activeSelf) continue;
                var level = child.name.Replace("grade_", "");
                if (activeGrade == "")
                {
                    activeGrade = level;
                }

                child.GetComponent<Lean.Gui.LeanToggle>().On = level == activeGrade;
            }

            // Cards from the previous grade are destroyed before the new ones arrive.
            foreach (Transform child in canvas)
            {
                Destroy(child.gameObject);
            }


            // The request path is bot/missions/{type}/{grade}, for example
            // bot/missions/production2/A.
            yield return LormelinApi.GetDataLocally($"bot/missions/{_type}/{activeGrade}", HandleMissionsList);
        }

        private void HandleMissionsList(JSONNode result)
        {
            // The placeholder starts visible and is hidden only if some mission yields a card.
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
                    var levelsJsons = missionKvp.Value["levels"].AsArray;
                    // Unlike the guided lists, the time is read from each mission's own time field
                    // and passed to the card.
                    var time = missionKvp.Value["time"].AsInt;
                    // The stars text is wrapped into an object, for example [2,0] becomes
                    // {"values":[2,0]}, since JsonUtility cannot parse a bare array.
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
                        // level_package is a JSON string parsed on its own. A StartDir that is not
                        // a Direction name makes Enum.Parse throw, and the catch then stops the
                        // whole list.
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
                    // Every card gets the same modal, and each card's click handler refills it for
                    // its own mission.
                    instance.GetComponent<MissionCardOffline>().SetMission(mission, _type, modal, time);

                    missionsList.Add(mission);
                }

                if (missionsList.Count > 0)
                {
                    levelsEmpty.SetActive(false);
                }
            }
            catch (Exception ex)
            {
                // On failure, cards made before the error remain and the placeholder keeps its
                // state from the top of the method.
                Debug.LogError($"Failed to parse data from server. Error: {ex.Message}");
            }

            LoadingScript.StopLoading();
        }
    }
}
