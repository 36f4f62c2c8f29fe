// The game's shared enums. Where an order matters it is noted; the rest hold the values the
// scripts name.

public enum eAttackMode { fist, melee, ranged }

// Indexes attack[] and attEquip[]: [1] is melee, [2] ranged.
public enum eAttackTypes { fist, melee, ranged }

public enum eEnemyList { normal, active, targetable, inFight }

public enum eEnemySpawnType { hunting = eEnemyList.active, fighting = eEnemyList.inFight }

// The aura materials are indexed type - 1, so none must stay 0.
public enum eAuraType { none, heal, speed, damage, defense, fire, poison, ice, immortal, thorns }

public enum eEnemySkillType { none, resurrect }

// Value 0 is no weapon of the listed kinds; HitEnemy's default branch plays the blade sound for it.
public enum eWeaponType { none, sword, mace, spear, staff }

// Value 0 is the HUD, guiInfo[0].
public enum eGuiMode { hud, skills, stats, inventory, options, cheat }

public enum eArcadeMode { normal, arena }

public enum ePlayerState { idle, walk, meleeAttack, rangedAttack, castAttack, skill }

public enum eDamageType { physic, fire, poison, magic, ice, lightning, bleeding }

public enum eEnemyState { observe, goAgressive, rushDelay, rush, attack, rammer, flee, hit, stunned, knockBack, frozen, blinded, enrage, skill, chilled }

public enum eEnemyMod { damage, damFire, damIce, damPoison, damLightning, damBleeding, damMagic, attackRating, attackSpeed, attackRange, defense, ctB, speed, agroRange, lifeReg, thorns, spendLife, explodeOnDeath }

public enum eEnemyAttackMode { melee, ranged, spray, grenade, rammer }

public enum eGrenadeType { spit, fire, magic }

public enum eMissFX { arrow, magic, fire, poison, ice }

public enum eEnemySpeakerType { voice, weapon }

public enum eEnemySoundType { taunt, attack, impact, block, hit, skill, die, step }

public enum eEnemyBuffFX { flee, blinded, stunned, enraged, explodeOnDeath }

public enum eEnemyQualityType { normal, champion, rare, unique }

public enum eLootType { normal }

public enum eUIsoundType { cannotDo, potionDrink, corpseExplosion, respawn }

public enum eUIspeakerType { ambient }

public enum eParticleFX { corpseExplosion, respawn, respawnPrepare }

public enum eTileEntity { none, enemy, npc, trigger }

public enum eAudioMixerType { Action }

public enum eTargetingWeight { min, med, max }

public enum eQueuedTargetType { none, position, npc, trigger, portal }

public enum eLevelType { normal, hell }

public enum eTriggerType { trigger, breakable, donation, merchant, multifunctional, stash, checkpoint, arcadeEntry, arcadeExit, arcadeUpgrade, shrine, hellgate }

public enum eCompType { damageTotal, critChTotal, fireTotal, iceTotal, lightningTotal, magicTotal, poisonTotal }

public enum ePlayerSoundType { attack, impact, crit, block, hit, skill, multiArrow, multiBlunt, multiStab, multiBlade }

public enum ePlayerSpeakerType { voice, weapon }

public enum eAttackEffectPosType { fullScreen, onPlayerPos }

public enum ePlayerSkillType { none, iceBolt }

public enum eDifficulty { normal }
