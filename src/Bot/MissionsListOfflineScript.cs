/*
 * Builds the offline list of guided or discovery missions for one grade, reading data through
 * LormelinApi.GetDataLocally. Start reads the mission type from PlayerPrefs, sets the page title
 * and runs GetMissionsList. RefreshChallenges reruns it for a given grade. GetMissionsList
 * switches on the matching grade toggle, clears the old cards and requests the missions.
 * HandleMissionsList then turns the result into Mission objects and MissionButtonOffline cards.
 * _type is set once in Start and is used in every request path and card.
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
    public class MissionsListOfflineScript : MonoBehaviour
    {
        public GameObject buttonPrefab;
        public Transform canvas;
        public GameObject title;
        public GameObject levelsEmpty;
        private string _type;

        public Transform gradesContainer;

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
            // Only the discovery page reveals this extra grade toggle. It must be activated before
            // GetMissionsList runs, because that loop skips inactive toggles.
            if (_type == "discover")
            {
                gradesContainer.Find($"grade_{9550393}").gameObject.SetActive(true);
            }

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

            // With no grade given, the first active toggle's name suffix becomes the grade. For
            // example, active children grade_A and grade_B with activeGrade "" give "A", which
            // turns A on and B off. Inactive toggles are left as they are.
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


            // Old cards are destroyed before the request so a refresh does not stack a new list on
            // top of the previous one.
            foreach (Transform child in canvas)
            {
                Destroy(child.gameObject);
            }


            // The path joins type and grade, for example bot/missions/discover/A, and the parsed
            // result goes to HandleMissionsList.
            yield return  LormelinApi.GetDataLocally($"bot/missions/{_type}/{activeGrade}", HandleMissionsList);
        }

        private void HandleMissionsList(JSONNode result)
        {
            // The empty placeholder is shown first and hidden only once at least one mission has
            // produced a card.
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
                    // JsonUtility cannot read a bare JSON array, so the stars text is wrapped as
                    // an object field. For example, [3,1,0] becomes {"values":[3,1,0]}.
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
                        // Each level_package holds the level as its own JSON string, parsed
                        // separately. Enum.Parse below throws on an unknown StartDir name, which
                        // ends the whole loop through the catch.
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
                    // The time comes from GameUtility.TempStorage keyed by the mission id, not
                    // from the fetched data.
                    var time = GameUtility.TempStorage.Get<int>(mission.MissionId);

                    instance.GetComponent<MissionButtonOffline>().SetMission(mission, _type, time);

                    missionsList.Add(mission);
                }

                if (missionsList.Count > 0)
                {
                    levelsEmpty.SetActive(false);
                }
            }
            catch (Exception ex)
            {
                // A failure ends the loop: cards created so far stay, and the placeholder keeps
                // the state set at the top.
                Debug.LogError($"Failed to parse data from server. Error: {ex.Message}");
            }

            // This runs after both success and a caught failure, so the loading message opened in
            // GetMissionsList is closed either way.
            LoadingScript.StopLoading();
        }
    }
}
