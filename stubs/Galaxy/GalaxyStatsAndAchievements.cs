// Stand-in for the Galaxy stats component: stats and achievements of the signed-in user through Galaxy's IStats.
using UnityEngine;

namespace Galaxy.Api
{
    public class GalaxyStatsAndAchievements : MonoBehaviour
    {
        private bool retrieved;

        private void Start()
        {
            try
            {
                GalaxyInstance.Stats().RequestUserStatsAndAchievements();
                retrieved = true;
            }
            catch (GalaxyInstance.Error error)
            {
                Debug.LogWarning("Could not request stats and achievements: " + error.Message);
            }
        }

        /// <summary>True once the user's stats were requested.</summary>
        public bool IsReadyToSubmitAchievements() => retrieved;

        public void SetAchievement(string key)
        {
            GalaxyInstance.Stats().SetAchievement(key);
            GalaxyInstance.Stats().StoreStatsAndAchievements();
        }

        public int GetStatInt(string key) => GalaxyInstance.Stats().GetStatInt(key);

        public void SetStatInt(string key, int value)
        {
            GalaxyInstance.Stats().SetStatInt(key, value);
            GalaxyInstance.Stats().StoreStatsAndAchievements();
        }
    }
}
