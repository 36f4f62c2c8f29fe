using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flies the enemies' missiles; on arrival the launching enemy's MakeDamage hits the bait or the
/// player.
/// </summary>
public class missileControl : MonoBehaviour
{
    public float speed;

    private List<Missile> missiles = new List<Missile>();
    private class Missile
    {
        public Enemy_Control enemy;
        public Vector3 pos;
        public bool toBait;
        public eMissFX fx;
    }

    public void LaunchMissileEnemy(Enemy_Control enemy, Transform from, eMissFX fx)
    {
        Dungeon_Control dungeonControl = InstanceFinder.Find<Dungeon_Control>();
        Missile missile = new Missile();
        missile.enemy = enemy;
        missile.pos = from.position + Vector3.up;
        missile.fx = fx;
        // The missile goes for the bait when the bait is closer to the enemy than the player.
        missile.toBait = dungeonControl.bait.active && Vector3.Distance(from.position, dungeonControl.bait.pos) < enemy.distanceToPlayer;
        missiles.Add(missile);
    }

    void Update()
    {
        Vector3 playerPos = InstanceFinder.Find<Player_Control>().transform.position;
        Vector3 baitPos = InstanceFinder.Find<Dungeon_Control>().bait.pos;
        for (int i = missiles.Count - 1; i >= 0; i--)
        {
            Missile missile = missiles[i];
            Vector3 target = (missile.toBait ? baitPos : playerPos) + Vector3.up;
            float step = speed * Time.deltaTime;
            if (Vector3.Distance(missile.pos, target) <= step)
            {
                missiles.RemoveAt(i);
                missile.enemy.MakeDamage(missile.toBait);
            }
            else
            {
                missile.pos = missile.pos + (target - missile.pos).normalized * step;
            }
        }
    }
}
