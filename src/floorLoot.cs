using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drops loot on the floor where an enemy died.
/// </summary>
public class floorLoot : MonoBehaviour
{
    public List<GameObject> drops = new List<GameObject>();

    public void DropLoot(eLootType type, int lvl, Vector3 pos)
    {
        GameObject loot = new GameObject("Loot " + type + " " + lvl);
        loot.transform.position = new Vector3(pos.x, Dungeon_Control.GetHeight(pos), pos.z);
        loot.transform.parent = transform;
        drops.Add(loot);
    }
}
