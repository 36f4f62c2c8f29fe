using UnityEngine;
using Xunit;

// The engine stand-in keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Helpers shared by the tests: the scene from host/ and a few look-ups into it.
/// </summary>
public static class Play
{
    public static Enemy_Control Enemy(Scene scene, string nameID)
    {
        foreach (Enemy_Control enemy in scene.spawn.enemies[(int)eEnemyList.normal])
        {
            if (enemy.nameID == nameID)
                return enemy;
        }
        return null;
    }

    public static Vector2Int Tile(Component c)
    {
        return Dungeon_Control.Pos2Tile(c.transform.position);
    }
}
