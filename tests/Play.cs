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

/// <summary>
/// Helpers for the player and enemy tests: a monster copy to change before spawning, a spawn on
/// a tile through the program's own spawn path, and a tile position.
/// </summary>
public static class Fight
{
    public static Vector3 Pos(int x, int y)
    {
        return Dungeon_Control.Tile2Pos(new Vector2Int(x, y), true);
    }

    // A copy of the scene's monster i, its AI and skill settings copied too.
    public static MonsterClass Monster(Scene scene, int i)
    {
        MonsterClass mon = Copy(scene.spawn.monsters[i]);
        mon.AI = Copy(mon.AI);
        mon.skill = Copy(mon.skill);
        return mon;
    }

    // A copy that never gets ready to fight: awake near the player it only stands and ticks.
    public static MonsterClass Passive(Scene scene, int i)
    {
        MonsterClass mon = Monster(scene, i);
        mon.AI.rushRange = 0f;
        return mon;
    }

    public static Enemy_Control Spawn(Scene scene, MonsterClass mon, int x, int y, eEnemyQualityType quality = eEnemyQualityType.normal, int lvl = 1)
    {
        return scene.spawn.InitSpawnNewEnemy(Pos(x, y), mon, lvl, quality, 1f, 1f);
    }

    // Kills the level's own monsters, so only the test's enemies act.
    public static void Clear(Scene scene)
    {
        foreach (Enemy_Control enemy in scene.spawn.enemies[(int)eEnemyList.normal].ToArray())
        {
            enemy.Kill();
        }
    }

    public static System.Collections.Generic.List<DamageClass> Damage(eDamageType type, float scale, float duration = 0f)
    {
        return new System.Collections.Generic.List<DamageClass> { new DamageClass(type, scale, duration, 0f, 0f) };
    }

    private static T Copy<T>(T source)
    {
        System.Reflection.MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        return (T)clone.Invoke(source, null);
    }
}
