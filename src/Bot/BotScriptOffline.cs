/*
 * Offline menu button handlers. Discover and Supervised store MissionTypes entries 0 and 1 in the
 * shared mission-type PlayerPrefs key before loading the offline missions list. LoadProduction
 * opens the offline production scene and leaves the key unchanged.
 */
using UnityEngine;

namespace Bot
{
    public class BotScriptOffline : MonoBehaviour
    {
        public void LoadDiscover()
        {
            PlayerPrefs.SetString("lormelin_pxjr_prof_global_missionType", GameUtility.MissionTypes[0]);
            LoadMissionsList();
        }
        
        public void LoadSupervised()
        {
            PlayerPrefs.SetString("lormelin_pxjr_prof_global_missionType", GameUtility.MissionTypes[1]);
            LoadMissionsList();
        }
        
        public void LoadProduction()
        {
            GameManager.Instance.LoadScene("PxBotJrProductionOfflineScreen");
        }
        
        private static void LoadMissionsList()
        {
            GameManager.Instance.LoadScene("PxBotJrMissionsListOfflineScreen");
        }
    }
}
