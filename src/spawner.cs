using UnityEngine;

// Spawns the traffic of a round; the scene holds it disabled until gameManager starts a round.
public class spawner : MonoBehaviour
{
}
