/*
 * Button handlers for three production choices. Each writes one entry of GameUtility.MissionTypes
 * (index 2, 3 or 4) into a shared PlayerPrefs mission-type key and then loads the productions list
 * scene. The key is written before the scene loads.
 */
using UnityEngine;

namespace Bot
{
    public class BotProductionsScript : MonoBehaviour
    {
        public void LoadProduction1()
        {
            PlayerPrefs.SetString("lormelin_pxjr_prof_global_missionType", GameUtility.MissionTypes[2]);
            LoadMissionsList();
        }
        
        public void LoadProduction2()
        {
            PlayerPrefs.SetString("lormelin_pxjr_prof_global_missionType", GameUtility.MissionTypes[3]);
            LoadMissionsList();
        }
        
        public void LoadProduction3()
        {
            PlayerPrefs.SetString("lormelin_pxjr_prof_global_missionType", GameUtility.MissionTypes[4]);
            LoadMissionsList();
        }
        
        private static void LoadMissionsList()
        {
            GameManager.Instance.LoadScene("PxBotJrProductionsListScreen");
        }
    }
}
