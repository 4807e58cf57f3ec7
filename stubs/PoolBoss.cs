// A small working replacement of the PoolBoss pooling library: SpawnInPool hands out an active copy of
// the prefab at the given place. Nothing here gives copies back, so each spawn makes a new one.
using UnityEngine;

public static class PoolBoss
{
    public static Transform SpawnInPool(Transform transToSpawn, Vector3 position, Quaternion rotation)
    {
        Transform copy = Object.Instantiate(transToSpawn);
        copy.gameObject.SetActive(true);
        copy.position = position;
        return copy;
    }
}
