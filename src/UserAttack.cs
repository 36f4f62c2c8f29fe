/*
 * Plain serializable data for one ordered attack or skill: its mode, damage list, added and
 * converted damage per element with durations, chances of knockback, stun and freezing, reach and
 * impact effects. Skillbutton_Control keeps one per slot in its skill array, and InitSkillStart
 * hands that same object to the player's userAttackList. Nothing here computes anything, so each
 * value means only what the code that reads it makes of it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An attack or skill the user ordered; HitEnemy reads it when the swing or cast lands.
/// </summary>
[System.Serializable]
public class UserAttack
{
    public eAttackMode attackMode;
    public bool isCast;
    public ePlayerSkillType activeSkill;
    /// <summary>
    /// Each instance starts with its own empty list, so a reader can loop over it without a null
    /// check, as long as nothing assigns null to it.
    /// </summary>
    public List<DamageClass> damageList = new List<DamageClass>();

    public float damageModifierPhysic;
    public bool ignoreDefenseRating;
    public bool ignoreCtB;
    public float knockBackChance;
    public float stunChance;
    public float frozenChance;
    public int multiShotArrowCount;
    public bool removePhysDamage;

    public float addPhysDam;
    public float addFireDam;
    public float addMagicDam;
    public float addIceDam;
    public float addPoisonDam;
    public float addPoisonDamDuration;
    public float addLightningDam;

    public float damageFireFromPhys;
    public float damageMagicFromPhys;
    public float damageIceFromPhys;
    public float damageIceDuration;
    public float damagePoisonFromPhys;
    public float damagePoisonDuration;
    public float infectOther;
    public float damageLightningFromPhys;
    public float damageLightningDuration;
    public float damageBleedingFromPhys;
    public float damageBleedingDuration;
    public bool spendLife;

    public float range;
    public float frustum;
    public eAttackEffectPosType posType;
    public float secondDamageMod;

    public GameObject particleImpactAttack;
    public bool particleImpactOnPlayer;
    public AudioClip soundFXImpactAttack;

    public bool chargeAttackBooster;
    public float getDamage;
    public float lifeDrain;
}
