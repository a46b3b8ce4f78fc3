// Stand-in for the Galaxy storage component: lists and deletes the user's cloud files through Galaxy's IStorage.
using UnityEngine;

namespace Galaxy.Api
{
    public class GalaxyStorage : MonoBehaviour
    {
        /// <summary>Every cloud file's name, or null when storage can't be reached.</summary>
        public string[] ListAllFilesFromOnlineStorage()
        {
            try
            {
                IStorage storage = GalaxyInstance.Storage();
                var names = new string[storage.GetFileCount()];
                for (uint i = 0; i < names.Length; i++)
                {
                    names[i] = storage.GetFileNameByIndex(i);
                }
                return names;
            }
            catch (GalaxyInstance.Error error)
            {
                Debug.LogWarning("Could not list Galaxy storage files: " + error.Message);
                return null;
            }
        }

        public void RemoveFileFromLocalStorage(string fileName)
        {
            try
            {
                GalaxyInstance.Storage().FileDelete(fileName);
            }
            catch (GalaxyInstance.Error error)
            {
                Debug.LogWarning("Could not delete Galaxy storage file " + fileName + ": " + error.Message);
            }
        }
    }
}
