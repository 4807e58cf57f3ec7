using UnityEngine;

// Its GameObject holds the background music's three AudioSources.
public class bgmusic : MonoBehaviour
{
    public static bgmusic instance;

    void Awake()
    {
        instance = this;
    }
}
