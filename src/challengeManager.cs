using UnityEngine;

public class challengeManager : MonoBehaviour
{
    // Each challenge's progress is one tag of the saved "challenges" file, so it lasts between sessions.
    public void saveProgress(int challenge, int amount)
    {
        string path = "challenges?tag=" + challenge;
        int progress = ES2.Exists(path) ? ES2.Load<int>(path) : 0;
        ES2.Save(progress + amount, path);
    }
}
