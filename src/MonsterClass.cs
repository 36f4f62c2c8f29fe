/*
 * Plain serializable data for one monster type, with nested classes for sounds, per-difficulty
 * resistances, per-state timings, a skill and AI ranges; it holds no logic. Several values come as
 * min/max pairs (life, damage, grenade radius). The arrays at the end are indexed by enums, so
 * their lengths have to match those enums.
 */
using UnityEngine;

/// <summary>
/// A monster's type: the stats, looks, sounds, resistances and behaviour Enemy_Control.Initialize
/// scales a spawned enemy by.
/// </summary>
[System.Serializable]
public class MonsterClass
{
    [System.Serializable]
    public class SoundClip
    {
        public eEnemySpeakerType speakerType;
        /// <summary>
        /// Starts as an empty array rather than null, so code reading its Length finds 0 instead of
        /// null.
        /// </summary>
        public AudioClip[] clip = new AudioClip[0];
    }

    [System.Serializable]
    public class Resistance
    {
        // One strength per difficulty.
        public float[] strength;
    }

    [System.Serializable]
    public class StateInfo
    {
        public float duration;
        public float delay;
        public float chance;
    }

    [System.Serializable]
    public class SkillInfo
    {
        public eEnemySkillType type;
        public float resurrectChance;
        public float resurrectInterval;
    }

    [System.Serializable]
    public class AIInfo
    {
        public float visibleRange;
        public float spotRange;
        public float chanceToSpot;
        public float agroRange;
        public float agroDuration;
        public float spotInterval;
        public float rushRange;
        public bool listenToOtherDied;
        public float alertRange;
        public float alertChance;
    }

    public string NameID;
    public float experience;
    public float lifeMin;
    public float lifeMax;
    public float lifeReg;
    public float rushSpeed;
    public int AStarDepth;
    public bool noDamageAura;

    public eEnemyAttackMode attackMode;
    public eGrenadeType grenadeType;
    /// <summary>
    /// The grenade radius range is int, matching the int radius that Grenade_Control.launchGrenade
    /// takes.
    /// </summary>
    public int grenadeEffectRadiusMin;
    public int grenadeEffectRadiusMax;
    public eMissFX missileFX;
    public float damMin;
    public float damMax;
    public float CtC;
    public float attRating;
    public float attRange;
    public float attSpeed;
    public float attFrequency;
    public float lifeDrain;
    public float damFire;
    public float durFire;
    public float damIce;
    public float durIce;
    public float damLightning;
    public float damPoison;
    public float durPoison;
    public float damBleeding;
    public float durBleeding;
    public float damMagic;
    public float durMagic;
    public int damDeath;
    public float damReflect;

    public float defenseRating;
    public float toBlock;
    public float damDecrease;

    public GameObject[] item1Hand;
    public GameObject[] itemShield;

    // Indexed by eEnemySoundType, eDamageType and eEnemyState.
    public SoundClip[] soundClip;
    public Resistance[] resist;
    public StateInfo[] state;
    /// <summary>
    /// skill and AI are created along with the instance, so they are not null on a fresh object,
    /// unlike the arrays above, which have no initializer.
    /// </summary>
    public SkillInfo skill = new SkillInfo();
    public AIInfo AI = new AIInfo();
}
