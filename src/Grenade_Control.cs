/*
 * Grenades are kept only as records in a list, with no moving object: launchGrenade stores each
 * one with its launch time, and Update polls the list every frame, resolving those whose time is
 * up against the player's position at that moment.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Throws grenades: each lands at its target after flightTime and hurts the player within its
/// radius with the damage of its type.
/// </summary>
public class Grenade_Control : MonoBehaviour
{
    public float flightTime;

    private List<Grenade> grenades = new List<Grenade>();
    private class Grenade
    {
        public Vector3 to;
        public eGrenadeType type;
        public float damage;
        public float duration;
        public int radius;
        public float launchTime;
    }

    public void launchGrenade(Vector3 from, Vector3 to, Quaternion rot, eGrenadeType type, float damage, float duration, int radius, bool fromEnemy)
    {
        Grenade grenade = new Grenade();
        grenade.to = to;
        grenade.type = type;
        grenade.damage = damage;
        grenade.duration = duration;
        grenade.radius = radius;
        grenade.launchTime = Time.time;
        grenades.Add(grenade);
    }

    void Update()
    {
        // Runs backwards so RemoveAt(i) does not shift entries still to be visited; several
        // grenades may land in one frame.
        for (int i = grenades.Count - 1; i >= 0; i--)
        {
            Grenade grenade = grenades[i];
            if (Time.time - grenade.launchTime < flightTime)
                continue;

            grenades.RemoveAt(i);
            Player_Control player = InstanceFinder.Find<Player_Control>();
            // The distance is measured in 3D, height included, and the radius is inclusive: with
            // radius 2, a player exactly 2 units away is hit.
            if (Vector3.Distance(player.transform.position, grenade.to) <= grenade.radius)
            {
                // Spit grenades, and any type not handled below, deal poison.
                eDamageType damageType = eDamageType.poison;
                if (grenade.type == eGrenadeType.fire)
                    damageType = eDamageType.fire;
                else if (grenade.type == eGrenadeType.magic)
                    damageType = eDamageType.magic;

                List<DamageClass> damage = new List<DamageClass>();
                damage.Add(new DamageClass(damageType, grenade.damage, grenade.duration, 0f, 0f));
                player.GetDamage(damage, eEnemyAttackMode.grenade);
            }
        }
    }
}
