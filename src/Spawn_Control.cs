using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns the level's enemies and keeps them in lists by eEnemyList: every living enemy, the
/// awake ones, the targetable ones and those in a fight.
/// </summary>
public class Spawn_Control : MonoBehaviour
{
    public List<Enemy_Control>[] enemies;

    // The enemy prefab is kept inactive; each spawn is a copy.
    public Enemy_Control enemyPrefab;
    public int monsterLevel;
    // Indexed by the layout's monster digit and by eEnemyQualityType.
    public MonsterClass[] monsters;
    public EnemyQualityClass[] qualityScale;
    public float[] qualityChance;
    // A rare enemy carries an aura of a random type; its value indexed by eAuraType.
    public float[] auraValue;
    public float auraRange;

    // Indexed by eEnemyBuffFX.
    public GameObject[] buffFX;
    public AudioClip[] buffSFX;
    public GameObject frozenDeadFX;
    public AudioClip[] frozenDeadSFX;

    void Awake()
    {
        enemies = new List<Enemy_Control>[System.Enum.GetNames(typeof(eEnemyList)).Length];
        for (int i = 0; i < enemies.Length; i++)
        {
            enemies[i] = new List<Enemy_Control>();
        }
    }

    void Update()
    {
        // An awake enemy within its rush range is ready to fight; out of range it tells itself so.
        foreach (Enemy_Control enemy in enemies[(int)eEnemyList.active])
        {
            if (!enemy.AI.readyToFight && enemy.distanceToPlayer < enemy.AI.rushRange)
            {
                enemy.GetReadyToFight();
            }
        }
    }

    public void SpawnLevel()
    {
        foreach (Dungeon_Control.strMonsterSpawn spawn in InstanceFinder.Find<Dungeon_Control>().monsterSpawns)
        {
            // One roll a monster, its chances taken in turn from the rarest quality; the rest stay normal.
            eEnemyQualityType quality = eEnemyQualityType.normal;
            float roll = Random.value;
            for (int i = qualityChance.Length - 1; i > 0 && quality == eEnemyQualityType.normal; i--)
            {
                if (roll < qualityChance[i])
                    quality = (eEnemyQualityType)i;
                roll -= qualityChance[i];
            }
            InitSpawnNewEnemy(Dungeon_Control.Tile2Pos(spawn.tile, true), monsters[spawn.index], monsterLevel, quality, 1f, 1f);
        }
    }

    public Enemy_Control InitSpawnNewEnemy(Vector3 pos, MonsterClass monClass, int lvl, eEnemyQualityType quality, float lifeScale, float damageScale)
    {
        Dungeon_Control dungeonControl = InstanceFinder.Find<Dungeon_Control>();
        Enemy_Control enemy = Instantiate(enemyPrefab, pos, Quaternion.identity);
        enemy.gameObject.SetActive(true);
        enemy.monClass = monClass;
        enemy.lvl = lvl;
        enemy.quality = quality;
        enemy.lifeMax *= lifeScale;
        enemy.init.damMin *= damageScale;
        enemy.init.damMax *= damageScale;
        enemy.Initialize(InstanceFinder.Find<Player_Control>(), InstanceFinder.Find<missileControl>(), qualityScale[(int)quality]);

        if (quality == eEnemyQualityType.rare)
        {
            eAuraType aura = (eAuraType)Random.Range(1, auraValue.Length);
            enemy.InitAura(aura, auraValue[(int)aura], auraRange);
        }

        Vector2Int tile = Dungeon_Control.Pos2Tile(pos);
        dungeonControl.activeTileMap[tile.x, tile.y].enemy = enemy;
        dungeonControl.activeTileMap[tile.x, tile.y].entity = eTileEntity.enemy;
        dungeonControl.activeSectors[dungeonControl.activeTileMap[tile.x, tile.y].sector].enemy.Add(enemy);
        AddToEnemyList(eEnemyList.normal, enemy);
        return enemy;
    }

    public void AddToEnemyList(eEnemyList type, Enemy_Control enemy)
    {
        if (!enemies[(int)type].Contains(enemy))
        {
            enemies[(int)type].Add(enemy);
            enemy.SetDebugSphere(type, true);
        }
    }

    public void RemoveFromEnemyList(eEnemyList type, Enemy_Control enemy)
    {
        if (enemies[(int)type].Remove(enemy))
        {
            enemy.SetDebugSphere(type, false);
        }
    }

    public void EnemyDied(Enemy_Control enemy)
    {
        for (int i = 0; i < enemies.Length; i++)
        {
            RemoveFromEnemyList((eEnemyList)i, enemy);
        }
    }
}
