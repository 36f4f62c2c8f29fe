/*
 * Drives one dungeon enemy as a Unity component. Initialize links it to the shared player,
 * dungeon, spawn, game, loot, missile and grenade controllers and scales its stats from its
 * monster class and quality; Update relies on those links, so Initialize has to run first. Each
 * frame Update wakes or sleeps the enemy by distance and line of sight, picks the player or an
 * active bait as its target, pulses any aura onto nearby normal enemies and ticks damage and
 * modifiers over time. It then runs a two-phase state machine: the current state's tick may
 * request a state through AI.doInit, and that state's entry block runs next. Hits arrive through
 * AttackFromPlayer, GetDamage and ApplyDamageToLife. Timed buffs go through AddModOverTime, which
 * keeps the modifier array in step and calls UpdateComponents to rebuild the live stats from the
 * init base values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Several inspector values here are multiplied in place by Initialize (xp, lifeMax and the attack
/// rating, defense and damage fields of init), so they act as per-prefab multipliers, and calling
/// Initialize twice would scale them twice.
/// </summary>
public class Enemy_Control : MonoBehaviour
{
    /// <summary>
    /// Both ends of every line-of-sight cast are raised by this offset, so the cast runs half a
    /// unit above the positions it is given.
    /// </summary>
    Vector3 vec3Lift05 = new Vector3(0f, 0.5f, 0f);
    /// <summary>
    /// Frame time used for movement, turning, regeneration and corpse sinking. It can hold the sum
    /// of several skipped frames (see the throttling in Update), so it is not always
    /// Time.deltaTime.
    /// </summary>
    private float deltaTime;
    /// <summary>
    /// Tells Update whether the next frame should restart deltaTime from the current frame or keep
    /// adding the time of skipped frames to it.
    /// </summary>
    private bool resetDeltaTime;

    [Header("Basic Stats")]
    public string nameID;
    public int lvl;
    /// <summary>
    /// Loot table type, passed with lvl to DropLoot when the enemy dies.
    /// </summary>
    public eLootType TCtype;
    public eEnemyQualityType quality;
    /// <summary>
    /// Initialize multiplies the inspector value by the monster class and quality experience
    /// factors and truncates the result to an int after each step.
    /// </summary>
    public int xp;

    /// <summary>
    /// life runs from 0 to lifeMax. Damage lowers it, drain and regeneration raise it but cap it at
    /// lifeMax, and Kill is called once it reaches 0.
    /// </summary>
    [Header("Life")]
    public float life;
    public float lifeMax;
    /// <summary>
    /// Indexed by eDamageType. It marks which poison, bleeding or ice effects are currently
    /// running, and infection skips enemies whose poison flag is already set.
    /// </summary>
    public bool[] dotActive;
    /// <summary>
    /// Regeneration per second. UpdateComponents sets it to init.lifeReg plus the lifeReg modifier,
    /// which is additive and starts at 0.
    /// </summary>
    private float lifeReg;

    /// <summary>
    /// Only its length is used, to size the modifier array to one slot per eEnemyMod value.
    /// </summary>
    private static readonly string[] eEnemyModNames = System.Enum.GetNames(typeof(eEnemyMod));
    /// <summary>
    /// One slot per eEnemyMod. Most slots are multipliers that start at 1, while lifeReg and
    /// explodeOnDeath start at 0 and are added. AddModOverTime and ModifyOverTime add and remove
    /// timed values here, and UpdateComponents turns the slots into live stats.
    /// </summary>
    private float[] modifier;

    /// <summary>
    /// Active timed modifiers. The list holds at most one entry per eEnemyMod type, because adding
    /// a type that is already present replaces the older entry.
    /// </summary>
    [Header("Mod over Time")]
    private List<structModOverTime> MoT;
    /// <summary>
    /// Each entry keeps the value it added to modifier so the exact amount can be taken back when
    /// it expires or is replaced.
    /// </summary>
    [System.Serializable]
    private struct structModOverTime
    {
        public eEnemyMod type;
        public float value;
        public float startTime;
        public float duration;
        /// <summary>
        /// Set when the mod came from an aura pulse. When such an entry expires, the enemy stops
        /// being an aura child and hides its aura visuals.
        /// </summary>
        public eAuraType auraType;
    }    

    /// <summary>
    /// Live movement data. The tile fields mirror the tile the enemy has claimed in the dungeon's
    /// active tile map.
    /// </summary>
    [Header("Movement")]
    public structMovement movement;
    [System.Serializable]
    public struct structMovement
    {
        /// <summary>
        /// Tiles still to walk, the nearest one first. Move removes the head when the enemy enters
        /// that tile.
        /// </summary>
        public List<Vector2Int> path;
        /// <summary>
        /// Unit direction on the ground plane (x of the world, then z) toward the next path tile.
        /// Move treats a zero step as nothing to walk.
        /// </summary>
        public Vector2 step;
        /// <summary>
        /// Tile currently claimed through SetTile and released through ClearTile.
        /// </summary>
        public Vector2Int tile;
        /// <summary>
        /// Landing point of a knockback, chosen on entry to the state and approached by lerping.
        /// </summary>
        public Vector3 knockBackPos;
        /// <summary>
        /// End point of a ramming charge, placed beyond the target.
        /// </summary>
        public Vector3 rammerPos;
        /// <summary>
        /// Search depth passed to the dungeon's MakePath, copied from the monster class.
        /// </summary>
        public int AStarDepth;
        /// <summary>
        /// Sector of the current tile. On a change SetTile reparents the enemy and moves it between
        /// the two sectors' enemy lists.
        /// </summary>
        public int sectorNow;
        public int sectorLast;
        /// <summary>
        /// Target tile seen at the last re-path during a rush, so a new path is only requested
        /// after the target has moved to another tile.
        /// </summary>
        public Vector2Int oldTargetTile;

        /// <summary>
        /// World speed along the path: init.rushSpeed times the speed modifier.
        /// </summary>
        public float rushSpeed;
        /// <summary>
        /// Equal to the speed modifier. It feeds the animator's speed parameter, so slowed enemies
        /// also animate more slowly.
        /// </summary>
        public float animSpeed;
    }

    /// <summary>
    /// Live offensive values. UpdateComponents rebuilds the damage, rating, speed, range and
    /// reflect fields from init and the modifiers, while the durations, mode and grenade data are
    /// copied once in Initialize.
    /// </summary>
    [Header("Offensive Stats")]
    public AttackComponent attack;
    [System.Serializable]
    public struct AttackComponent
    {
        public eEnemyAttackMode mode;
        public eGrenadeType grenadeType;
        public int grenadeEffectRadiusMin;
        public int grenadeEffectRadiusMax;
        /// <summary>
        /// Recomputed on every attack against the player in MakeDamage, so a value stored between
        /// attacks is only the last result.
        /// </summary>
        public float toHit;
        public float damMin;
        public float damMax;
        /// <summary>
        /// Chance to crit, compared with Random.value; a crit doubles the base damage roll.
        /// </summary>
        public float CtC;
        public int CtCAdd;
        public int rating;
        public float range;
        public float speed;  // seconds between attacks
        public float rate;   // Attack Frequency
        /// <summary>
        /// Fraction of the damage the player reports back that is returned to this enemy as life.
        /// </summary>
        public float lifeDrain;
        public float damFire;
        public float durFire;
        public float damIce;
        public float durIce;
        public float damLightning;
        public float damPoison;
        public float durPoison;
        public float damMagic;
        public float durMagic;
        public float damBleeding;
        public float durBleeding;
        public int damDeath;
        /// <summary>
        /// Thorns factor used by AttackFromPlayer to send part of each hit back to the attacker.
        /// </summary>
        public float damReflect;
        /// <summary>
        /// Missile look for ranged attacks; an arrow is swapped for an elemental missile when the
        /// enemy deals that element.
        /// </summary>
        public eMissFX missileFX;
    }
    /// <summary>
    /// Base values before timed modifiers. UpdateComponents multiplies or adds the modifier slots
    /// to these to get the live attack, defense, movement and AI values, so buffs never change
    /// these fields themselves.
    /// </summary>
    public struct strInit
    {
        public float damMax;
        public float damMin;
        public float damFire;
        public float damIce;
        public float damLightning;
        public float damBleeding;
        public float damPoison;
        public float damMagic;
        public int attackRating;
        public float attackSpeed;
        public int defense;
        public float rushSpeed;
        public float agroRange;
        public float attackRange;
        public float lifeReg;
        public float CtB;
        public float damageReflect;
    }
    /// <summary>
    /// Two lists of running damage-over-time effects: index 0 holds poison and index 1 holds
    /// bleeding.
    /// </summary>
    List<DoTClass>[] DoT;
    /// <summary>
    /// Per-list carry of damage below 1 per tick, paid out once it adds up to 1.
    /// </summary>
    private float[] smallDoT;
    /// <summary>
    /// Time of the last damage-over-time tick.
    /// </summary>
    private float lastDotTime;
    /// <summary>
    /// Minimum seconds between damage-over-time ticks, 0.1 after Initialize.
    /// </summary>
    private float dotInterval;

    /// <summary>
    /// Live defensive values, rebuilt by UpdateComponents apart from damDec.
    /// </summary>
    [Header("Defensive Stats")]
    public DefenseComponent defense;
    [System.Serializable]
    public struct DefenseComponent
    {
        public int rating;
        /// <summary>
        /// Block chance as a fraction, capped at 0.35, or at 0.75 for an enemy whose own aura is
        /// immortal.
        /// </summary>
        public float toBlock;
        public float damDec;
    }
    /// <summary>
    /// Fraction of each damage type removed, indexed by eDamageType and chosen per difficulty in
    /// Initialize. At 0.99 or above the player's resistance pierce is not added, and splinter
    /// damage does nothing against physical immunity.
    /// </summary>
    public float[] resistance;

    /// <summary>
    /// One record per eEnemyState, indexed by the state's value. Entry blocks use delay and
    /// lastTime as a cooldown, ticks use startTime and duration, and chance scales how likely
    /// outside events push the enemy into that state.
    /// </summary>
    private StateMachine[] state;
    private struct StateMachine
    {
        public eEnemyState stateType;
        /// <summary>
        /// Set by ResetStateTimer on entry; ticks compare Time.time with this to end the state.
        /// </summary>
        public float startTime;
        /// <summary>
        /// Cooldown reference for the entry check. Some states set it to Time.time plus duration,
        /// so their cooldown counts from the end of the state rather than its start.
        /// </summary>
        public float lastTime;
        public float defaultDuration;
        /// <summary>
        /// defaultDuration, or a forced duration, times a random 0.8 to 1.2, drawn on each entry.
        /// </summary>
        public float duration;
        public float delay;
        /// <summary>
        /// Probability factor; for frozen, stunned and knockback it is multiplied by the chance the
        /// player's hit carries.
        /// </summary>
        public float chance;
    }

    /// <summary>
    /// Runtime AI flags and ranges. Some ranges are filled from the monster class and quality in
    /// Initialize, and agroRange is rebuilt by UpdateComponents.
    /// </summary>
    [Header("AI-Behaviour")]
    public EnemyBehaviour AI;

    [System.Serializable]
    public struct EnemyBehaviour
    {
        public bool isActive;
        public bool isAlive;
        public bool isOnScreen;
        /// <summary>
        /// Set while the enemy lies inside the game's targetable viewport rectangle, and it keeps
        /// the enemy in the spawn controller's targetable list.
        /// </summary>
        public bool isTargetable;
        public bool readyToFight;
        public bool isVisible;
        public bool lineOfSightToPlayer;
        public bool lineOfSightToTarget;
        public Vector3 targetPosition;
        /// <summary>
        /// Updated by every successful CheckLineOfSight, including casts toward bait or other
        /// enemies. Deactivation compares it with agroDuration.
        /// </summary>
        public float lastTimeLoS;
        public bool blind;
        public float visibleRange;
        public float spotRange;
        public float chanceToSpot;
        public float spotInterval;
        public float lastSpotCheck;
        /// <summary>
        /// True until the first rushDelay or rush entry. It makes the first engagement go through
        /// rushDelay, with its taunt, before rushing.
        /// </summary>
        public bool firstAgro;
        public bool agroOn;
        public float agroRange;
        public float agroDuration;
        public float rushRange;
        public float alertRange;
        public float alertChance;
        public eEnemyState state;
        /// <summary>
        /// Marks a pending state entry. While set, Update skips the current state's tick and runs
        /// the entry block for AI.state instead.
        /// </summary>
        public bool doInit;
        public bool listenToOtherDied;
        /// <summary>
        /// Duration that the next ResetStateTimer uses in place of the state's default, set through
        /// ForceState.
        /// </summary>
        public float forcedStateDuration;
        public bool forcedState;
        public bool forcedAgro;
        public bool enraged;
        public bool chilled;
        public bool frozen;
        public bool spendLife;
        /// <summary>
        /// Fraction of lifeMax dealt as physical damage to nearby enemies when the corpse falls,
        /// copied from the explodeOnDeath modifier by UpdateComponents.
        /// </summary>
        public float corpseExplosion;
    }

    /// <summary>
    /// Aura this enemy emits. auraMod is the modifier slot it feeds, auraValue the amount and
    /// auraRange the reach, and auraDelay and auraLastTime pace the pulses in Update.
    /// </summary>
    [Header("Aura")]
    public eAuraType auraType;
    private float auraValue;
    private float auraRange;
    /// <summary>
    /// True while a mod from someone's aura is active on this enemy. Aura pulses skip such enemies,
    /// so auras do not chain.
    /// </summary>
    private bool isAuraChild;
    private eEnemyMod auraMod;
    private float auraDelay = 4;
    private float auraLastTime;

    /// <summary>
    /// State for the resurrect skill. OtherEnemyDied fills the dead enemy's data, and the skill
    /// state later spawns it again.
    /// </summary>
    private strSkillBehaviour skill;
    private struct strSkillBehaviour
    {
        public eEnemyQualityType resurrectMonQuality;
        public int resurrectMonLvl;
        public Vector3 resurrectMonPos;
        public MonsterClass resurrectMonClass;
        public eEnemySkillType type;
        public float resurrectChance;
        public float resurrectInterval;
        /// <summary>
        /// Time of the last accepted resurrect request, used with resurrectInterval as a cooldown.
        /// </summary>
        public float lastCall;
    }

    [Header("Misc")]
    public float distanceToPlayer;
    public float distanceToTarget;
    /// <summary>
    /// From 0 to 1: 0 when the player faces straight at this enemy, 1 when the player faces
    /// directly away.
    /// </summary>
    public float angleToPlayer;
    /// <summary>
    /// Mix of facing and distance weighted by the player's settings; CompareWeight sorts on it.
    /// </summary>
    public float sortWeight;
    public bool isEntity;
    public string entityID;
    /// <summary>
    /// Carry of hits below the level-based threshold in ApplyDamageToLife, added to the next hit
    /// once the sum reaches the threshold.
    /// </summary>
    private float saveSmallDamage;
    private Camera gameCam;

    private GameObject goBuffFX;
    private GameObject[] goBuff;
    private ParticleSystem[] buffFX;
    private Animator animator;
    [Header("Enemy Mesh & Material-specs")]
    private GameObject mesh;
    /// <summary>
    /// Mesh materials that use the enemy diffuse shader; champion and rare enemies get the quality
    /// FX shader on these.
    /// </summary>
    private List<Material> difMat;
    private GameObject rig;
    private GameObject visuals;
    private GameObject auraPlane;
    private GameObject auraSphere;
    private GameObject debugSphere;
    private GameObject outline;
    private GameObject chilledMesh;
    private GameObject freezeMesh;
    private GameObject specialEffectDeath;
    public MonsterClass monClass;

    /// <summary>
    /// Links to the shared game controllers, filled at the start of Initialize; nearly every method
    /// relies on them.
    /// </summary>
    private RemoteScript remote;
    private struct RemoteScript
    {
        public Player_Control playerControl;
        public Game_Control gameControl;
        public missileControl missControl;
        public Dungeon_Control dungeonControl;
        public Spawn_Control spawnControl;
        public floorLoot lootControl;
        public Grenade_Control grenadeControl;
    }

    /// <summary>
    /// Base stats before modifiers; see strInit.
    /// </summary>
    public strInit init;

    private static readonly string[] eEnemySpeakerTypeNames = System.Enum.GetNames(typeof(eEnemySpeakerType));
    private static readonly string[] eEnemySoundTypeNames = System.Enum.GetNames(typeof(eEnemySoundType));
    private static readonly string[] eDamageTypeNames = System.Enum.GetNames(typeof(eDamageType));
    private static readonly string[] eEnemyStateNames = System.Enum.GetNames(typeof(eEnemyState));

    /// <summary>
    /// One AudioSource per eEnemySpeakerType, so sounds on different speakers can play at the same
    /// time.
    /// </summary>
    private SoundPlayer[] soundPlayer;
    private struct SoundPlayer
    {
        public eEnemySpeakerType speakerType;
        public AudioSource speaker;
    }

    /// <summary>
    /// Clips per eEnemySoundType copied from the monster class, each tagged with the speaker that
    /// plays it.
    /// </summary>
    private SoundClip[] soundClip;
    private struct SoundClip
    {
        public eEnemySoundType soundType;
        public eEnemySpeakerType speakerType;
        public AudioClip[] clip;
    }

    private AudioSource audioBuffSFX;
    private AudioClip[] sfxBuff;

    /// <summary>
    /// Only read by CompareHelpDist here.
    /// </summary>
    public float helpDistance;

    /// <summary>
    /// Set by Kill for a non-frozen death; Update drops the corpse two seconds later.
    /// </summary>
    private float deathStartTime;
    private bool corpseDown;
    private float corpseDownStart;
    /// <summary>
    /// Checked by OtherEnemyDied, which will not resurrect an enemy whose flag is set.
    /// </summary>
    public bool resurrected;

    #region Unity-Core Behaviours

    /// <summary>
    /// Runs the whole per-frame AI. The order matters: sleep checks, the dead corpse sequence,
    /// activation, on-screen status, frame throttling, target choice, aura pulse, damage and
    /// modifiers over time, regeneration, then the state tick and state entry.
    /// </summary>
    private void Update()
    {
        // While the global sleep flags are on, the enemy does nothing at all, not even its death
        // handling.
        if (remote.gameControl.allEnemiesSleep || remote.gameControl.sleepCheat)
            return;

        // Dead enemies run only the corpse sequence and then return. A frozen death skips it and
        // the object is destroyed at once, because Kill leaves AI.frozen set in that case.
        if (!AI.isAlive)
        {
            if (!AI.frozen)
            {
                if (!corpseDown)
                {
                    // Two seconds after death the corpse falls once: the corpse explosion goes off
                    // and the nearest listener is told about the death.
                    if (Time.time - deathStartTime > 2f)
                    {
                        corpseDown = true;
                        corpseDownStart = Time.time;

                        List<DamageClass> incomingDamage = new List<DamageClass>();
                        List<Enemy_Control> affected = new List<Enemy_Control>();

                        // Example: a corpseExplosion of 0.5 and a lifeMax of 200 give one
                        // 100-point physical hit to each active enemy within 3 units.
                        if (AI.corpseExplosion > 0f)
                        {
                            incomingDamage.Add(new DamageClass(eDamageType.physic, AI.corpseExplosion * lifeMax, 0f, 0f, 0f));
                            remote.gameControl.SfxPlay(eUIsoundType.corpseExplosion);
                            remote.gameControl.StartParticleFX(transform.position, eParticleFX.corpseExplosion);
                        }

                        // Explosion victims and the death listener are both taken from the active
                        // enemy list only.
                        if (remote.spawnControl.enemies[(int)eEnemyList.active].Count > 0)
                        {
                            int index = 0;
                            bool canOverrideOtherDead = false;

                            for (int i = 0; i < remote.spawnControl.enemies[(int)eEnemyList.active].Count; i++)
                            {
                                Enemy_Control checkedEnemy = remote.spawnControl.enemies[(int)eEnemyList.active][i];

                                if (AI.corpseExplosion > 0f && Vector3.Distance(checkedEnemy.transform.position, transform.position) < 3f)
                                    affected.Add(checkedEnemy);

                                // This picks the nearest listener within 5 units that can see the
                                // corpse; the first one found is compared with no earlier pick.
                                if (checkedEnemy.AI.listenToOtherDied && checkedEnemy.CheckLineOfSight(transform.position) && Vector3.Distance(checkedEnemy.transform.position, transform.position) < 5f && (!canOverrideOtherDead || Vector3.Distance(checkedEnemy.transform.position, transform.position) < Vector3.Distance(remote.spawnControl.enemies[(int)eEnemyList.active][index].transform.position, transform.position)))
                                {
                                    index = i;
                                    canOverrideOtherDead = true;
                                }
                            }

                            if (canOverrideOtherDead)
                            {
                                remote.spawnControl.enemies[(int)eEnemyList.active][index].OtherEnemyDied(this);
                            }

                            if (affected.Count > 0)
                            {
                                foreach (Enemy_Control affectedEnemy in affected)
                                {
                                    affectedEnemy.GetDamage(incomingDamage);
                                }
                            }
                        }
                    }
                }

                // The else belongs to the inner if: for three seconds after the drop the corpse
                // sinks by deltaTime/8 per frame, and after that it is destroyed.
                if (corpseDown)
                    if (Time.time - corpseDownStart > 3f)
                        Destroy(gameObject);
                    else
                        transform.Translate(Vector3.down * deltaTime / 8.0f);
            }
            else
            {
                Destroy(gameObject);
            }

            return;
        }

        // An inactive enemy only checks whether to wake. It wakes within visibleRange (any
        // distance in arena mode) if it can see the player or the player is inside agroRange, and
        // then joins the active list.
        if (!AI.isActive)
        {
            distanceToPlayer = Vector3.Distance(transform.position, remote.playerControl.transform.position);

            if (distanceToPlayer < AI.visibleRange || remote.gameControl.gameSettings.arcadeMode == eArcadeMode.arena)
            {
                AI.lineOfSightToPlayer = CheckLineOfSight(remote.playerControl.transform.position);

                if (AI.lineOfSightToPlayer || distanceToPlayer < AI.agroRange)
                {
                    AI.isActive = true;
                    AI.firstAgro = true;
                    remote.spawnControl.AddToEnemyList(eEnemyList.active, this);
                }
            }

            return;
        }

        distanceToPlayer = Vector3.Distance(transform.position, remote.playerControl.transform.position);

        // Deactivation is only checked when no state entry is pending, so a state that was just
        // requested still gets its entry block run.
        if (!AI.doInit)
        {
            // In normal mode the enemy sleeps beyond 1.2 times visibleRange; with a visibleRange
            // of 20 that is beyond 24 units.
            if (distanceToPlayer > AI.visibleRange * 1.2f && remote.gameControl.gameSettings.arcadeMode == eArcadeMode.normal)
            {
                AI.isActive = false;
                UpdateVisibility(false);
                remote.spawnControl.RemoveFromEnemyList(eEnemyList.active, this);
                Select(false);
                animator.SetFloat("speed", 0.0f);
                return;
            }
            else
            {
                AI.lineOfSightToPlayer = CheckLineOfSight(remote.playerControl.transform.position);
                // Outside arena mode, losing sight of the player for longer than agroDuration also
                // puts the enemy to sleep.
                if (!AI.lineOfSightToPlayer && Time.time - AI.lastTimeLoS > AI.agroDuration && remote.gameControl.gameSettings.arcadeMode != eArcadeMode.arena)
                {
                    AI.isActive = false;
                    UpdateVisibility(false);
                    remote.spawnControl.RemoveFromEnemyList(eEnemyList.active, this);
                    Select(false);
                    animator.SetFloat("speed", 0.0f);
                    return;
                }
            }
        }

        // Viewport coordinates run from 0 to 1 across the screen, which is the space the game's
        // targetable and on-screen rectangles are written in.
        Vector3 viewPos = gameCam.WorldToViewportPoint(transform.position);

        if (remote.gameControl.rectTargetable.Contains(viewPos))
        {
            AI.isTargetable = true;

            if (remote.gameControl.rectOnScreen.Contains(viewPos))
            {
                AI.isOnScreen = true;

                // A multiplier carrier reports its buff FX position to the game on every processed
                // frame while it is on screen.
                if (hasMultiplier)
                    remote.gameControl.AddArenaMultiplierPos(goBuffFX.transform.position);
            }
            else
            {
                AI.isOnScreen = false;
            }

            UpdateVisibility(AI.lineOfSightToPlayer);

            remote.spawnControl.AddToEnemyList(eEnemyList.targetable, this);
        }
        else
        {
            AI.isOnScreen = false;
            AI.isTargetable = false;
            UpdateVisibility(false);
            remote.spawnControl.RemoveFromEnemyList(eEnemyList.targetable, this);
            Select(false);
        }

        // Enemies ready to fight process every frame. Others process about half the frames at
        // random, and on skipped frames deltaTime adds up the skipped time, so the next processed
        // frame moves by that sum. Example: frames of 16, 17 and 18 ms, the first two skipped:
        // deltaTime becomes 16 then 33 ms, and the processed frame uses 33 ms.
        if (AI.readyToFight)
        {
            if (resetDeltaTime)
            {
                resetDeltaTime = false;
                deltaTime = Time.deltaTime;
            }
            resetDeltaTime = true;
        }
        else if (Random.value < 0.5f)
        {
            if (resetDeltaTime)
            {
                resetDeltaTime = false;
                deltaTime = Time.deltaTime;
            }
            resetDeltaTime = true;
        }
        else
        {
            if (resetDeltaTime)
            {
                resetDeltaTime = false;
                deltaTime = Time.deltaTime;
            }
            else
            {
                deltaTime += Time.deltaTime;
            }
            return;
        }

        // With an active bait in sight, the enemy targets whichever of bait and player is nearer,
        // counting the player only if it is also in sight. Otherwise it targets the player.
        if (remote.dungeonControl.bait.active)
        {
            bool lineOfSightToBait = CheckLineOfSight(remote.dungeonControl.bait.pos);

            if (lineOfSightToBait)
            {
                AI.lineOfSightToTarget = true;

                float distanceToBait = Vector3.Distance(transform.position, remote.dungeonControl.bait.pos);

                if (AI.lineOfSightToPlayer)
                {
                    if (distanceToBait < distanceToPlayer)
                    {
                        distanceToTarget = distanceToBait;
                        AI.targetPosition = remote.dungeonControl.bait.pos;
                    }
                    else
                    {
                        distanceToTarget = distanceToPlayer;
                        AI.targetPosition = remote.playerControl.transform.position;
                    }
                }
                else
                {
                    distanceToTarget = distanceToBait;
                    AI.targetPosition = remote.dungeonControl.bait.pos;
                }
            }
            else
            {
                distanceToTarget = distanceToPlayer;
                AI.lineOfSightToTarget = AI.lineOfSightToPlayer;
                AI.targetPosition = remote.playerControl.transform.position;
            }
        }
        else
        {
            distanceToTarget = distanceToPlayer;
            AI.lineOfSightToTarget = AI.lineOfSightToPlayer;
            AI.targetPosition = remote.playerControl.transform.position;
        }

        // The dot product of the player's facing with the direction from this enemy to the player
        // is mapped from the range -1..1 to 0..1.
        angleToPlayer = (Vector3.Dot(remote.playerControl.transform.forward, Vector3.Normalize(remote.playerControl.transform.position - transform.position)) + 1) / 2;
        // Example: with the player facing the enemy (angle 0) at a distance of 4, the weight is 4
        // times weightDistance.
        sortWeight = angleToPlayer * remote.playerControl.weightDirection + distanceToPlayer * remote.playerControl.weightDistance;

        // A stunned enemy emits no aura pulses.
        if (auraType != eAuraType.none && AI.state != eEnemyState.stunned)
        {
            // The mod lasts 4.1 seconds, a little longer than the 4-second pulse used by most
            // auras, so those buffs are refreshed before they run out. Immortal and thorns pulses
            // come 5.1 to 8.5 seconds apart, which leaves gaps.
            float auraModDuration = 4.1f;

            if (Time.time - auraLastTime > auraDelay)
            {
                // The new delay is drawn here and applies to the following pulse; the first pulse
                // comes 4 seconds after InitAura.
                switch (auraType)
                {
                    case eAuraType.heal:
                    case eAuraType.speed:
                    case eAuraType.damage:
                    case eAuraType.defense:
                    case eAuraType.fire:
                    case eAuraType.poison:
                    case eAuraType.ice:
                        auraDelay = 4f;
                        break;
                    case eAuraType.immortal:
                    case eAuraType.thorns:
                        auraDelay = Random.Range(5.1f, 8.5f);
                        break;
                }

                auraLastTime = Time.time;

                // A block aura of 100 or more gives its owner only 50 per pulse, while each
                // affected enemy gets the full value on a coin flip.
                if (auraMod == eEnemyMod.ctB && auraValue >= 100f)
                {
                    AddModOverTime(auraMod, 50f, auraModDuration, auraType);
                }
                else
                {
                    AddModOverTime(auraMod, auraValue, auraModDuration, auraType);
                }


                // At most 8 enemies from the normal list are buffed per pulse. They must be of
                // normal quality, not already under an aura, within auraRange and in this enemy's
                // line of sight.
                if (remote.spawnControl.enemies[(int)eEnemyList.normal].Count > 0)
                {
                    List<Enemy_Control> affected = new List<Enemy_Control>();
                    int maxAffected = 8;

                    foreach (Enemy_Control affectedEnemy in remote.spawnControl.enemies[(int)eEnemyList.normal])
                    {
                        if (affectedEnemy.quality == eEnemyQualityType.normal && !affectedEnemy.isAuraChild && Vector3.Distance(transform.position, affectedEnemy.transform.position) <= auraRange && CheckLineOfSight(affectedEnemy.transform.position))
                        {
                            // Monster classes flagged noDamageAura refuse damage, fire, ice and
                            // poison auras and do not count toward the limit of 8.
                            if (affectedEnemy.monClass.noDamageAura)
                                if (auraMod == eEnemyMod.damFire || auraMod == eEnemyMod.damIce || auraMod == eEnemyMod.damPoison || auraMod == eEnemyMod.damage)
                                    continue;

                            affected.Add(affectedEnemy);
                            maxAffected--;
                            if (maxAffected <= 0)
                                break;
                        }
                    }

                    if (affected.Count > 0)
                    {
                        foreach (Enemy_Control affectedEnemy in affected)
                        {
                            if (auraMod == eEnemyMod.ctB && auraValue >= 100f)
                            {
                                if (Random.value > 0.5f)
                                    affectedEnemy.AddModOverTime(auraMod, auraValue, auraModDuration, auraType);
                            }
                            else
                            {
                                affectedEnemy.AddModOverTime(auraMod, auraValue, auraModDuration, auraType);
                            }
                        }
                    }
                }
            }
        }

        // Order within the frame: damage over time can kill the enemy first, then expired
        // modifiers are removed, then regeneration uses the updated lifeReg.
        GetDamageOverTime();
        ModifyOverTime();
        LifeRegeneration();

        // Phase one ticks the current state and may request a transition by setting AI.doInit;
        // phase two below then runs the entry block of the new state in the same frame.
        if (!AI.doInit)
        {
            switch (AI.state)
            {
                case eEnemyState.flee:
                    // A forced agro cuts the flee short, but the flee's Move below still runs this
                    // frame.
                    if (AI.forcedAgro)
                    {
                        DisableBuffFX(eEnemyBuffFX.flee);
                        AI.state = eEnemyState.rush;
                        AI.doInit = true;
                    }

                    // Move returns false when the path is finished or blocked, which ends the
                    // flee.
                    if (!Move(movement.rushSpeed))
                    {
                        DisableBuffFX(eEnemyBuffFX.flee);
                        animator.SetFloat("speed", 0.0f);
                        AI.state = eEnemyState.goAgressive;
                        AI.doInit = true;
                    }
                    break;

                case eEnemyState.rush:
                    // The enemy stops once it is inside 80% of its attack range with sight of the
                    // target, so small target movement does not put it straight back out of range.
                    if (distanceToTarget < attack.range * 0.8f && AI.lineOfSightToTarget)
                    {
                        animator.SetFloat("speed", 0.0f);

                        if (attack.mode == eEnemyAttackMode.rammer)
                        {
                            AI.state = eEnemyState.rammer;
                        }
                        else
                        {
                            AI.state = eEnemyState.attack;
                        }

                        AI.doInit = true;
                    }
                    else if (distanceToTarget > AI.rushRange && remote.gameControl.gameSettings.arcadeMode == eArcadeMode.normal)
                    {
                        GetReadyToFight(false);
                    }
                    else if (!Move(movement.rushSpeed))
                    {
                        if (remote.gameControl.gameSettings.arcadeMode == eArcadeMode.arena)
                        {
                            GetReadyToFight(true);
                        }
                        else
                        {
                            GetReadyToFight(false);
                        }

                        AI.state = eEnemyState.observe;
                        AI.doInit = true;
                    }
                    break;

                case eEnemyState.rushDelay:
                    // rushDelay is the taunt pause before the first rush; its length is the timer
                    // drawn on entry.
                    if (Time.time - state[(int)eEnemyState.rushDelay].startTime > state[(int)eEnemyState.rushDelay].duration)
                    {
                        AI.state = eEnemyState.rush;
                        AI.doInit = true;
                    }
                    break;

                case eEnemyState.hit:
                    if (Time.time - state[(int)eEnemyState.hit].startTime > state[(int)eEnemyState.hit].duration)
                    {
                        AI.state = eEnemyState.observe;
                        AI.doInit = true;
                    }
                    break;

                // A blinded or stunned enemy that recovers goes into enrage rather than back to
                // observe.
                case eEnemyState.blinded:
                    if (Time.time - state[(int)eEnemyState.blinded].startTime > state[(int)eEnemyState.blinded].duration)
                    {
                        DisableBuffFX(eEnemyBuffFX.blinded);
                        AI.state = eEnemyState.enrage;
                        AI.doInit = true;
                    }
                    break;

                case eEnemyState.stunned:
                    if (Time.time - state[(int)eEnemyState.stunned].startTime > state[(int)eEnemyState.stunned].duration)
                    {
                        DisableBuffFX(eEnemyBuffFX.stunned);
                        AI.state = eEnemyState.enrage;
                        AI.doInit = true;
                        freezeMesh.SetActive(false);
                        animator.speed = 1.0f;
                        AI.frozen = false;
                    }
                    break;

                // Leaving frozen clears both the chill and freeze visuals and the ice flag, and
                // restarts the animator.
                case eEnemyState.frozen:
                    if (Time.time - state[(int)eEnemyState.frozen].startTime > state[(int)eEnemyState.frozen].duration)
                    {
                        chilledMesh.SetActive(false);
                        freezeMesh.SetActive(false);
                        dotActive[(int)eDamageType.ice] = false;
                        AI.frozen = false;
                        animator.speed = 1.0f;
                        AI.state = eEnemyState.enrage;
                        AI.doInit = true;
                    }
                    break;

                // The ram ends on reaching the ram point: the enemy claims its tile if that tile
                // is a valid hover spawn, and otherwise it dies. Within 1 unit of the target it
                // deals its damage and dies instead.
                case eEnemyState.rammer:
                    if (Vector3.Distance(transform.position, movement.rammerPos) < 0.5f)
                    {
                        movement.tile = Dungeon_Control.Pos2Tile(transform.position);

                        if (remote.dungeonControl.TileIsValidHoverSpawn(movement.tile))
                        {
                            SetTile(movement.tile);
                            AI.state = eEnemyState.observe;
                            AI.doInit = true;
                        }
                        else
                        {
                            Kill();
                        }
                    }
                    else if (distanceToTarget < 1.0f)
                    {
                        MakeDamage(BaitIsCloserThanPlayer());
                        movement.tile = Dungeon_Control.Pos2Tile(transform.position);
                        SetTile(movement.tile);
                        Kill();
                    }
                    else
                    {
                        // Covers 10*deltaTime of the remaining gap each frame, so it slows near
                        // the end; at 0.02 s per frame that is 20% of the gap.
                        transform.position = Vector3.Lerp(transform.position, movement.rammerPos, 10f * deltaTime);
                    }

                    LookAtPos(movement.rammerPos);

                    break;

                // The knockback ends within 0.5 units of the landing point; the enemy then claims
                // the landing tile and is stunned.
                case eEnemyState.knockBack:
                    if (Vector3.Distance(transform.position, movement.knockBackPos) < 0.5f)
                    {
                        movement.tile = Dungeon_Control.Pos2Tile(movement.knockBackPos);
                        SetTile(movement.tile);
                        AI.state = eEnemyState.stunned;
                        AI.doInit = true;
                    }
                    else
                    {
                        transform.position = Vector3.Lerp(transform.position, movement.knockBackPos, 10f * deltaTime);
                    }

                    break;

                case eEnemyState.attack:
                    // The hit resolves attack.speed seconds after the attack started, matching the
                    // windup of the attack animation triggered on entry.
                    if (Time.time - state[(int)eEnemyState.attack].startTime > attack.speed)
                    {
                        state[(int)eEnemyState.attack].lastTime = Time.time;

                        if (attack.mode == eEnemyAttackMode.melee)
                        {
                            // A bait within melee range takes the hit before the player does. The
                            // player is only hit if alive and within range.
                            if (BaitIsCloseToMeleeAttack())
                            {
                                MakeDamage(true);
                            }
                            else if (!remote.playerControl.AI.dead && distanceToPlayer <= attack.range)
                            {
                                MakeDamage();
                            }
                        }
                        else if (attack.mode == eEnemyAttackMode.ranged)
                        {
                            // Arrow users fire an elemental missile if they deal any magic, fire,
                            // poison or ice damage, checked in that order.
                            eMissFX weapon = attack.missileFX;

                            if (weapon == eMissFX.arrow)
                            {
                                if (attack.damMagic > 0f)
                                    weapon = eMissFX.magic;
                                else if (attack.damFire > 0f)
                                    weapon = eMissFX.fire;
                                else if (attack.damPoison > 0f)
                                    weapon = eMissFX.poison;
                                else if (attack.damIce > 0f)
                                    weapon = eMissFX.ice;
                            }

                            remote.missControl.LaunchMissileEnemy(this, transform, weapon);
                        }
                        else if (attack.mode == eEnemyAttackMode.spray)
                        {
                            MakeDamage(BaitIsCloserThanPlayer());
                        }
                        else if (attack.mode == eEnemyAttackMode.grenade)
                        {
                            float dam = 0f;
                            float dur = 0f;

                            // Grenade damage is the element's multiplier times a base roll between
                            // damMin and damMax. Grenade types not listed here launch with 0
                            // damage and 0 duration.
                            switch (attack.grenadeType)
                            {
                                case eGrenadeType.spit:
                                    dam = attack.damPoison * UnityEngine.Random.Range(attack.damMin, attack.damMax);
                                    dur = attack.durPoison;
                                    break;
                                case eGrenadeType.fire:
                                    dam = attack.damFire * UnityEngine.Random.Range(attack.damMin, attack.damMax);
                                    dur = attack.durFire;
                                    break;
                                case eGrenadeType.magic:
                                    dam = attack.damMagic * UnityEngine.Random.Range(attack.damMin, attack.damMax);
                                    dur = attack.durMagic;
                                    break;
                            }

                            remote.grenadeControl.launchGrenade(transform.position, AI.targetPosition, transform.rotation, attack.grenadeType, dam, dur, Random.Range(attack.grenadeEffectRadiusMin, attack.grenadeEffectRadiusMax), true);
                        }

                        // A flee chance of 1 or more makes the enemy flee after every attack;
                        // lastTime is reset to 0 so the flee entry's cooldown check passes.
                        if (state[(int)eEnemyState.flee].chance >= 1f)
                        {
                            state[(int)eEnemyState.flee].lastTime = 0f;
                            AI.state = eEnemyState.flee;
                        }
                        else
                        {
                            AI.state = eEnemyState.goAgressive;
                        }

                        AI.doInit = true;
                    }

                    LookAtPos(AI.targetPosition);

                    break;

                // When the skill timer ends, the stored dead enemy is spawned again at its death
                // position with its class, level and quality.
                case eEnemyState.skill:
                    if (Time.time - state[(int)eEnemyState.skill].startTime > state[(int)eEnemyState.skill].duration)
                    {
                        state[(int)eEnemyState.skill].lastTime = Time.time;

                        switch (skill.type)
                        {
                            case eEnemySkillType.resurrect:

                                remote.spawnControl.InitSpawnNewEnemy(skill.resurrectMonPos, skill.resurrectMonClass, skill.resurrectMonLvl, skill.resurrectMonQuality, 1f, 1f);
                                remote.gameControl.StartParticleFX(skill.resurrectMonPos, eParticleFX.respawn);
                                remote.gameControl.SfxPlay(eUIsoundType.respawn);
                                break;
                        }

                        AI.state = eEnemyState.goAgressive;
                        AI.doInit = true;
                    }

                    LookAtPos(skill.resurrectMonPos);

                    break;

                // Observe waits for SpotCheck to notice the target, but only while readyToFight is
                // set.
                case eEnemyState.observe:
                    if (AI.readyToFight)
                    {
                        if (SpotCheck())
                        {
                            AI.state = eEnemyState.goAgressive;
                            AI.doInit = true;
                        }
                    }
                    break;
            }
        }

        // Phase two: the entry block for AI.state. An entry that sets AI.doInit again, for example
        // by falling back to observe, is handled on the next processed frame.
        if (AI.doInit)
        {
            AI.doInit = false;

            List<Vector2Int> path = new List<Vector2Int>();

            switch (AI.state)
            {
                // Flee starts only after its delay has passed since the last flee ended; lastTime
                // is set to the planned end of the flee. The enemy runs away from the player and
                // alerts nearby buddies.
                case eEnemyState.flee:
                    if (Time.time - state[(int)eEnemyState.flee].lastTime > state[(int)eEnemyState.flee].delay)
                    {
                        remote.spawnControl.AddToEnemyList(eEnemyList.inFight, this);
                        AlertBuddies();
                        path = GetNewPath(Dungeon_Control.Pos2Tile(getFleePos(remote.playerControl.transform.position, attack.range * 0.9f)));

                        if (path.Count > 0)
                        {
                            EnableBuffFX(eEnemyBuffFX.flee);
                            ResetStateTimer(eEnemyState.flee);
                            state[(int)eEnemyState.flee].lastTime = Time.time + state[(int)eEnemyState.flee].duration;
                            movement.path = path;
                            movement.step = GetStep(transform.position, Dungeon_Control.Tile2Pos(movement.path[0]));
                            animator.SetFloat("speed", movement.animSpeed);
                            animator.SetFloat("walkType", 0.5f);
                        }
                        else
                        {
                            AI.state = eEnemyState.observe;
                            AI.doInit = true;
                        }
                    }
                    else
                    {
                        AI.state = eEnemyState.observe;
                        AI.doInit = true;
                    }

                    break;

                // Plays the taunt and the agro animation once, then waits out the rushDelay timer
                // in phase one.
                case eEnemyState.rushDelay:
                    remote.spawnControl.AddToEnemyList(eEnemyList.inFight, this);
                    sfxPlay(eEnemySoundType.taunt);
                    animator.SetFloat("speed", 0.0f);
                    animator.SetTrigger("agro");
                    AI.firstAgro = false;
                    ResetStateTimer(eEnemyState.rushDelay);
                    break;

                // Starting a rush always clears any freeze, even if the enemy came here straight
                // from frozen.
                case eEnemyState.rush:
                    freezeMesh.SetActive(false);
                    animator.speed = 1.0f;
                    AI.frozen = false;

                    remote.spawnControl.AddToEnemyList(eEnemyList.inFight, this);
                    AlertBuddies();
                    AI.firstAgro = false;

                    // GetNewPath always returns at least one tile, so the fallback to observe
                    // below is only a guard.
                    path = GetNewPath(Dungeon_Control.Pos2Tile(AI.targetPosition));

                    if (path.Count > 0)
                    {
                        movement.path = path;
                        movement.step = GetStep(transform.position, Dungeon_Control.Tile2Pos(movement.path[0]));
                        animator.SetFloat("speed", movement.animSpeed);
                        animator.SetFloat("walkType", 1.0f);
                    }
                    else
                    {
                        AI.state = eEnemyState.observe;
                        AI.doInit = true;
                    }

                    break;

                // A hit reaction needs its delay since the previous hit ended, because lastTime is
                // set to the end of this reaction. Example: duration 0.5 and delay 1 allow a new
                // reaction 1.5 s after this one starts.
                case eEnemyState.hit:
                    if (Time.time - state[(int)eEnemyState.hit].lastTime > state[(int)eEnemyState.hit].delay)
                    {
                        sfxPlay(eEnemySoundType.hit);
                        animator.SetFloat("speed", 0.0f);
                        animator.SetTrigger("hit");
                        ResetStateTimer(eEnemyState.hit);
                        state[(int)eEnemyState.hit].lastTime = Time.time + state[(int)eEnemyState.hit].duration;
                    }
                    else
                    {
                        AI.state = eEnemyState.observe;
                        AI.doInit = true;
                    }
                    break;

                case eEnemyState.blinded:
                    if (Time.time - state[(int)eEnemyState.blinded].lastTime > state[(int)eEnemyState.blinded].delay)
                    {
                        EnableBuffFX(eEnemyBuffFX.blinded);
                        animator.SetFloat("speed", 0.0f);
                        animator.SetTrigger("agro");
                        ResetStateTimer(eEnemyState.blinded);
                        state[(int)eEnemyState.blinded].lastTime = Time.time + state[(int)eEnemyState.blinded].duration;
                    }
                    else
                    {
                        AI.state = eEnemyState.observe;
                        AI.doInit = true;
                    }
                    break;

                // Frozen has no cooldown check. It stops the animator and marks ice as active
                // until the frozen tick ends.
                case eEnemyState.frozen:
                    freezeMesh.SetActive(true);
                    dotActive[(int)eDamageType.ice] = true;
                    AI.frozen = true;
                    animator.speed = 0f;

                    ResetStateTimer(eEnemyState.frozen);
                    state[(int)eEnemyState.frozen].lastTime = Time.time;
                    break;

                // A stun clears chill and freeze visuals and shows the stun FX; like hit, its
                // cooldown counts from the end of the stun.
                case eEnemyState.stunned:
                    if (Time.time - state[(int)eEnemyState.stunned].lastTime > state[(int)eEnemyState.stunned].delay)
                    {
                        chilledMesh.SetActive(false);
                        freezeMesh.SetActive(false);
                        animator.speed = 1.0f;
                        AI.frozen = false;
                        EnableBuffFX(eEnemyBuffFX.stunned);
                        animator.SetFloat("speed", 0.0f);
                        animator.SetTrigger("hit");
                        ResetStateTimer(eEnemyState.stunned);
                        state[(int)eEnemyState.stunned].lastTime = Time.time + state[(int)eEnemyState.stunned].duration;
                    }
                    else
                    {
                        AI.state = eEnemyState.observe;
                        AI.doInit = true;
                    }
                    break;

                // Knockback releases the current tile now and claims the landing tile on arrival,
                // so the slide itself holds no tile.
                case eEnemyState.knockBack:
                    if (Time.time - state[(int)eEnemyState.knockBack].lastTime > state[(int)eEnemyState.knockBack].delay)
                    {
                        animator.SetFloat("speed", 0.0f);
                        animator.SetTrigger("hit");
                        ResetStateTimer(eEnemyState.knockBack);
                        state[(int)eEnemyState.knockBack].lastTime = Time.time;
                        // The knockback distance is 5 times a random 0.6 to 1.0, pointing away
                        // from the player and clipped by the dungeon's tile check.
                        movement.knockBackPos = getKnockBackPos(remote.playerControl.transform.position, 5f * UnityEngine.Random.Range(0.6f, 1.0f));
                        ClearTile(movement.tile);
                    }
                    else
                    {
                        AI.state = eEnemyState.observe;
                        AI.doInit = true;
                    }
                    break;
                // A ram needs its delay since the last ram began. It aims about twice the current
                // target distance along the line to the target, so the charge passes through it.
                case eEnemyState.rammer:
                    if (Time.time - state[(int)eEnemyState.rammer].lastTime > state[(int)eEnemyState.rammer].delay)
                    {
                        remote.spawnControl.AddToEnemyList(eEnemyList.inFight, this);
                        sfxPlay(eEnemySoundType.taunt);
                        animator.SetFloat("speed", 1.0f);
                        animator.SetFloat("walkType", 1.0f);
                        ResetStateTimer(eEnemyState.rammer);
                        state[(int)eEnemyState.rammer].lastTime = Time.time;
                        movement.rammerPos = getRammingPos(AI.targetPosition, distanceToTarget * Random.Range(1.8f, 2.2f));
                        ClearTile(movement.tile);
                    }
                    else
                    {
                        AI.state = eEnemyState.observe;
                        AI.doInit = true;
                    }
                    break;
                // The attack's delay is attack.rate (see Initialize), so consecutive attacks are
                // at least that far apart measured from their starts.
                case eEnemyState.attack:
                    if (Time.time - state[(int)eEnemyState.attack].lastTime > state[(int)eEnemyState.attack].delay)
                    {
                        remote.spawnControl.AddToEnemyList(eEnemyList.inFight, this);
                        sfxPlay(eEnemySoundType.attack);
                        animator.SetFloat("speed", 0.0f);
                        animator.SetTrigger("attack");
                        ResetStateTimer(eEnemyState.attack);
                        state[(int)eEnemyState.attack].lastTime = Time.time;
                    }
                    else
                    {
                        AI.state = eEnemyState.observe;
                        AI.doInit = true;
                    }
                    break;

                // Only the resurrect skill plays out. For any other skill type the enemy returns
                // to observe right after the sound and animation.
                case eEnemyState.skill:
                    if (Time.time - state[(int)eEnemyState.skill].lastTime > state[(int)eEnemyState.skill].delay)
                    {
                        sfxPlay(eEnemySoundType.skill);
                        animator.SetFloat("speed", 0.0f);
                        animator.SetTrigger("skill");
                        ResetStateTimer(eEnemyState.skill);
                        state[(int)eEnemyState.skill].lastTime = Time.time;

                        switch (skill.type)
                        {
                            case eEnemySkillType.resurrect:
                                remote.spawnControl.AddToEnemyList(eEnemyList.inFight, this);
                                remote.gameControl.StartParticleFX(skill.resurrectMonPos, eParticleFX.respawnPrepare);
                                break;
                            default:
                                AI.state = eEnemyState.observe;
                                AI.doInit = true;
                                break;
                        }
                    }
                    else
                    {
                        AI.state = eEnemyState.observe;
                        AI.doInit = true;
                    }
                    break;

                // Observe clears the flee and blinded FX and leaves the in-fight list.
                case eEnemyState.observe:
                    DisableBuffFX(eEnemyBuffFX.flee);
                    DisableBuffFX(eEnemyBuffFX.blinded);
                    remote.spawnControl.RemoveFromEnemyList(eEnemyList.inFight, this);
                    animator.SetFloat("speed", 0.0f);
                    break;

                // Enrage adds a damage modifier for 4 seconds and goes straight on to goAgressive;
                // GetDamage also doubles the damage an enraged enemy takes.
                case eEnemyState.enrage:
                    DisableBuffFX(eEnemyBuffFX.flee);
                    DisableBuffFX(eEnemyBuffFX.blinded);
                    // The damage modifier starts at 1, so adding 0.8 to 1.2 roughly doubles the
                    // damage. Example: 1.0 gives a factor of 2.0.
                    AddModOverTime(eEnemyMod.damage, Random.Range(0.8f, 1.2f), 4f);
                    AI.enraged = true;
                    EnableBuffFX(eEnemyBuffFX.enraged);
                    AI.state = eEnemyState.goAgressive;
                    AI.doInit = true;
                    break;

                // goAgressive is a decision state: back to observe if not ready, attack or ram if
                // the target is in range and in sight, give up if it is beyond rushRange in normal
                // mode, and otherwise rush.
                case eEnemyState.goAgressive:
                    DisableBuffFX(eEnemyBuffFX.flee);
                    DisableBuffFX(eEnemyBuffFX.blinded);

                    if (!AI.readyToFight)
                    {
                        AI.state = eEnemyState.observe;
                        AI.doInit = true;
                    }
                    else if (distanceToTarget < attack.range && AI.lineOfSightToTarget)
                    {
                        animator.SetFloat("speed", 0.0f);

                        if (attack.mode == eEnemyAttackMode.rammer)
                        {
                            AI.state = eEnemyState.rammer;
                        }
                        else
                        {
                            AI.state = eEnemyState.attack;
                        }

                        AI.doInit = true;
                    }
                    else if (distanceToTarget > AI.rushRange && remote.gameControl.gameSettings.arcadeMode == eArcadeMode.normal)
                    {
                        GetReadyToFight(false);
                    }
                    else
                    {
                        // The first engagement goes through rushDelay for its taunt; later ones
                        // rush straight away.
                        if (AI.firstAgro)
                            AI.state = eEnemyState.rushDelay;
                        else
                            AI.state = eEnemyState.rush;

                        AI.doInit = true;
                    }
                    break;
            }
        }
    }
    #endregion

    /// <summary>
    /// True only when an active bait is strictly nearer than the player's last measured distance.
    /// </summary>
    private bool BaitIsCloserThanPlayer()
    {
        if (remote.dungeonControl.bait.active && Vector3.Distance(transform.position, remote.dungeonControl.bait.pos) < distanceToPlayer)
            return true;

        return false;
    }

    /// <summary>
    /// True when an active bait is inside the current attack range.
    /// </summary>
    private bool BaitIsCloseToMeleeAttack()
    {
        if (remote.dungeonControl.bait.active && Vector3.Distance(transform.position, remote.dungeonControl.bait.pos) < attack.range)
            return true;

        return false;
    }

    /// <summary>
    /// Sets readyToFight and, unless the enemy is rushing or deciding, sends it back to observe.
    /// With ready set, observe then spots through SpotCheck.
    /// </summary>
    public void GetReadyToFight(bool ready = true)
    {
        AI.readyToFight = ready;

        if (AI.state != eEnemyState.rush && AI.state != eEnemyState.goAgressive)
        {
            AI.state = eEnemyState.observe;
            AI.doInit = true;
        }
    }

    /// <summary>
    /// Spotting needs sight of the target and no blindness. Inside agroRange, or anywhere in arena
    /// mode, the target is spotted at once. Inside spotRange there is one roll against chanceToSpot
    /// per spotInterval.
    /// </summary>
    private bool SpotCheck()
    {
        if (!AI.blind && AI.lineOfSightToTarget)
        {
            if (distanceToTarget < AI.agroRange || remote.gameControl.gameSettings.arcadeMode == eArcadeMode.arena)
            {
                return true;
            }
            else if (distanceToTarget < AI.spotRange && Time.time - AI.lastSpotCheck > AI.spotInterval)
            {
                AI.lastSpotCheck = Time.time;

                if (Random.value < AI.chanceToSpot)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Stamps the start time and draws the duration for a state that is being entered. A pending
    /// forced duration is used once and then cleared.
    /// </summary>
    private void ResetStateTimer(eEnemyState newState)
    {
        state[(int)newState].startTime = Time.time;

        if (AI.forcedState)
        {
            AI.forcedState = false;
            state[(int)newState].duration = AI.forcedStateDuration;
        }
        else
        {
            state[(int)newState].duration = state[(int)newState].defaultDuration;
        }

        // Example: a default duration of 2 seconds becomes 1.6 to 2.4 seconds.
        state[(int)newState].duration *= Random.Range(0.8f, 1.2f);
    }

    /// <summary>
    /// Queues a state from outside. Its entry runs on the next processed frame, and the given
    /// duration replaces the default once when the entry calls ResetStateTimer; frozen and the
    /// timed effect states do this.
    /// </summary>
    public void ForceState(eEnemyState stateType, float duration = 3f)
    {
        AI.forcedState = true;
        AI.forcedStateDuration = duration;
        AI.state = stateType;
        AI.doInit = true;
    }

    /// <summary>
    /// The outline appears only when requested, the game setting allows it and the mesh is visible;
    /// every other case hides it.
    /// </summary>
    public void Select(bool on)
    {
        if (on && remote.gameControl.gameSettings.showTargetVisualisation && mesh.activeInHierarchy)
        {
            outline.SetActive(on);
        }
        else
        {
            outline.SetActive(false);
        }
    }

    /// <summary>
    /// Advances one frame along movement.path at the given speed. When the next position lies in a
    /// tile held by something else, it tries moving only along x and then only along z before
    /// giving up. It returns false when the enemy is blocked, the path runs out or there is nothing
    /// to walk, and true after a move.
    /// </summary>
    private bool Move(float speed)
    {
        Vector3 target;

        // A missing or empty path or a zero step means there is nothing to walk; callers react to
        // the false result by changing state.
        if (movement.path != null && movement.path.Count > 0 && movement.step != Vector2.zero)
        {
            Vector2 step = movement.step;
            target = transform.position;
            target = new Vector3(target.x + step.x * speed * deltaTime, transform.position.y, target.z + step.y * speed * deltaTime);

            Vector2Int targetTile = Dungeon_Control.Pos2Tile(target);

            if (movement.tile != targetTile)
            {
                // A blocked tile leads to sliding along one axis at full component speed, snapped
                // to 1 or -1, so the enemy can slip along walls and other enemies.
                if (remote.dungeonControl.TileIsNotThisEnemy(targetTile, this) || !remote.dungeonControl.TileIsEmpty(targetTile))
                {
                    // edge Check X
                    if (step.x > 0) step.x = 1f; else step.x = -1f;

                    target = transform.position;
                    target = new Vector3(target.x + step.x * speed * deltaTime, transform.position.y, target.z);
                    targetTile = Dungeon_Control.Pos2Tile(target);

                    if (movement.tile != targetTile)
                    {
                        if (remote.dungeonControl.TileIsNotThisEnemy(targetTile, this) || !remote.dungeonControl.TileIsEmpty(targetTile))
                        {
                            // edge Check Y
                            if (step.y > 0) step.y = 1f; else step.y = -1f;

                            target = transform.position;
                            target = new Vector3(target.x, transform.position.y, target.z + step.y * speed * deltaTime);
                            targetTile = Dungeon_Control.Pos2Tile(target);

                            if (movement.tile != targetTile)
                            {
                                if (remote.dungeonControl.TileIsNotThisEnemy(targetTile, this) || !remote.dungeonControl.TileIsEmpty(targetTile))
                                {
                                    movement.path.Clear();
                                    return false;
                                }
                            }
                        }
                    }
                }

                // The claim on the tile map moves from the old tile to the new one as soon as the
                // position crosses into it.
                ClearTile(movement.tile);
                movement.tile = targetTile;
                SetTile(movement.tile);

                // Reaching the head tile pops it and re-aims at the next one; an empty path ends
                // the walk with false, even though the enemy did move into the tile.
                if (movement.tile == movement.path[0])
                {
                    movement.path.RemoveAt(0);

                    if (movement.path.Count == 0)
                    {
                        return false;
                    }
                    else
                    {
                        movement.step = GetStep(transform.position, Dungeon_Control.Tile2Pos(movement.path[0]));
                    }
                }

                // During a rush the path is recomputed each time the target is seen on a new tile,
                // at most once per tile change of the enemy itself.
                Vector2Int targetPos = Dungeon_Control.Pos2Tile(AI.targetPosition);

                if (AI.state == eEnemyState.rush && targetPos != movement.oldTargetTile && AI.lineOfSightToTarget)
                {
                    movement.oldTargetTile = targetPos;

                    List<Vector2Int> newPath = GetNewPath(targetPos);

                    if (newPath.Count > 0)
                    {
                        movement.path = newPath;
                        movement.step = GetStep(transform.position, Dungeon_Control.Tile2Pos(movement.path[0]));
                    }
                }
            }

            // The height is taken from the dungeon at the new x and z, so the enemy follows the
            // floor.
            target = new Vector3(target.x, Dungeon_Control.GetHeight(target), target.z);

            LookAtPos(target);

            transform.position = target;

            return true;
        }
        else
        {
            Debug.Log("Stop Walk -> movement.path == null && movement.path.Count == 0 && movement.step == Vector2.zero");
            return false;
        }
    }

    /// <summary>
    /// A target that is in line across the tiles is returned as a one-tile path. Otherwise A* is
    /// tried from the world positions, and if it finds nothing, the last tile in line toward the
    /// target is used. The result always has at least one tile.
    /// </summary>
    private List<Vector2Int> GetNewPath(Vector2Int target)
    {
        List<Vector2Int> path = null;

        // checkTileLoS gives the farthest tile reachable in a straight line; if that is the target
        // itself, A* is skipped.
        Vector2Int losTile = remote.dungeonControl.checkTileLoS(movement.tile, target);

        if (losTile != target)
            path = remote.dungeonControl.MakePath(transform.position, Dungeon_Control.Tile2Pos(target), movement.AStarDepth);

        if (path == null || path.Count == 0)
        {
            path = new List<Vector2Int>(1);
            path.Add(losTile);
        }

        return path;
    }

    /// <summary>
    /// Releases the tile in the dungeon's active tile map so other enemies and movement checks see
    /// it as free.
    /// </summary>
    private void ClearTile(Vector2Int pos)
    {
        remote.dungeonControl.activeTileMap[pos.x, pos.y].enemy = null;
        remote.dungeonControl.activeTileMap[pos.x, pos.y].entity = eTileEntity.none;
    }

    /// <summary>
    /// Claims the tile, and on entering a new sector reparents the transform under that sector's
    /// logic object and moves this enemy between the two sectors' enemy lists.
    /// </summary>
    private void SetTile(Vector2Int pos)
    {
        remote.dungeonControl.activeTileMap[pos.x, pos.y].enemy = this;
        remote.dungeonControl.activeTileMap[pos.x, pos.y].entity = eTileEntity.enemy;

        int newSector = remote.dungeonControl.activeTileMap[pos.x, pos.y].sector;

        if (movement.sectorNow != newSector)
        {
            movement.sectorLast = movement.sectorNow;
            movement.sectorNow = newSector;
            transform.parent = remote.dungeonControl.activeSectors[movement.sectorNow].LOGIC.transform;
            remote.dungeonControl.activeSectors[movement.sectorNow].enemy.Add(this);
            remote.dungeonControl.activeSectors[movement.sectorLast].enemy.Remove(this);
        }
    }

    /// <summary>
    /// Returns the unit direction on the ground plane from a to b, packed as (x, z); identical
    /// points give zero.
    /// </summary>
    private Vector2 GetStep(Vector3 a, Vector3 b)
    {
        Vector2 a2 = new Vector2(a.x, a.z);
        Vector2 b2 = new Vector2(b.x, b.z);

        return (b2 - a2).normalized;
    }

    /// <summary>
    /// Turns toward the target on the ground plane only, easing by 10*deltaTime per frame; a target
    /// right at the enemy's position leaves the rotation alone.
    /// </summary>
    private void LookAtPos(Vector3 target)
    {
        Vector3 direction = (new Vector3(target.x, 0f, target.z) - new Vector3(transform.position.x, 0f, transform.position.z)).normalized;

        if (direction != Vector3.zero)
        {
            Quaternion lookRot = Quaternion.LookRotation(direction);
            transform.rotation = Quaternion.Slerp(transform.rotation, lookRot, deltaTime * 10f);
        }
    }

    /// <summary>
    /// Resolves one attack against the bait or the player. The bait takes a single scaled roll. The
    /// player gets a hit roll, a shield block check and then a list of typed damage, and the damage
    /// the player reports back can feed life drain.
    /// </summary>
    public void MakeDamage(bool targetIsBait = false)
    {
        if (targetIsBait)
        {
            float dmg = Random.Range(attack.damMin, attack.damMax);

            if (Random.value < attack.CtC)
            {
                dmg *= 2.0f;
            }

            // Only the first positive element among fire, poison, magic and ice scales the damage
            // dealt to the bait.
            if (attack.damFire > 0f)
            {
                dmg *= attack.damFire;
            }
            else if (attack.damPoison > 0f)
            {
                dmg *= attack.damPoison;
            }
            else if (attack.damMagic > 0f)
            {
                dmg *= attack.damMagic;
            }
            else if (attack.damIce > 0f)
            {
                dmg *= attack.damIce;
            }

            sfxPlay(eEnemySoundType.impact);
            remote.dungeonControl.damageToBait(dmg);
        }
        else
        {
            // The player's attack-rate reduction is the general value plus the melee or ranged
            // part, clamped between 0 and the player's maximum.
            float reductionTotal = remote.playerControl.defense.attackRateDecTotal;

            if (attack.mode == eEnemyAttackMode.melee)
                reductionTotal += remote.playerControl.defense.attackRateDecMelee;
            else if (attack.mode == eEnemyAttackMode.ranged)
                reductionTotal += remote.playerControl.defense.attackRateDecRanged;

            // Example: a rating of 200 with a reduction of 10 gives 180. Against a player defense
            // of 180 that is 2*180/360 = 1, and at equal levels of 5 it becomes 1*5/10 = 0.5,
            // which lies within the 0.05 to 0.95 clamp.
            reductionTotal = Mathf.Clamp(reductionTotal, 0f, remote.playerControl.init.maxTarAttDecrease);

            float toHit = attack.rating;
            toHit -= toHit * reductionTotal / 100f;
            float rating = remote.playerControl.defense.rating;

            attack.toHit = 2 * toHit / (toHit + rating) * lvl / (lvl + remote.playerControl.lvl); // get next toHit value as rating could have changed before attack
            attack.toHit = Mathf.Clamp(attack.toHit, 0.05f, 0.95f);

            // Spray attacks ignore the rating and hit with a chance of 0.95.
            if (attack.mode == eEnemyAttackMode.spray)
                attack.toHit = 0.95f;

            if (Random.value < attack.toHit)
            {
                // A block needs a shield, melee mode, a one-handed melee weapon, an expired block
                // cooldown and a roll against the block chance given in percent; a block cancels
                // all damage.
                if (remote.playerControl.AI.hasShield && remote.playerControl.AI.attackMode == eAttackMode.melee && !remote.playerControl.attEquip[(int)eAttackTypes.melee].twoHand && (Time.time - remote.playerControl.defense.blockLastTime > remote.playerControl.defense.blockDelay && Random.value < remote.playerControl.defense.blockChance / 100f))
                {
                    remote.playerControl.defense.blockLastTime = Time.time;
                    sfxPlay(eEnemySoundType.block);
                }
                else
                {
                    List<DamageClass> incomingDamage = new List<DamageClass>();

                    float dam = Random.Range(attack.damMin, attack.damMax);

                    if (Random.value < attack.CtC)
                    {
                        dam *= 2.0f;
                    }

                    // Each positive element becomes its own entry scaled from the same base roll.
                    // A physical entry is added only when no element applies.
                    if (attack.damFire > 0f)
                    {
                        incomingDamage.Add(new DamageClass(eDamageType.fire, attack.damFire * dam, 0f, 0f, 0f));
                    }

                    if (attack.damPoison > 0f)
                    {
                        incomingDamage.Add(new DamageClass(eDamageType.poison, attack.damPoison * dam, attack.durPoison, 0f, 0f));
                    }

                    if (attack.damBleeding > 0f)
                    {
                        incomingDamage.Add(new DamageClass(eDamageType.bleeding, attack.damBleeding * dam, attack.durBleeding, 0f, 0f));
                    }

                    if (attack.damMagic > 0f)
                    {
                        incomingDamage.Add(new DamageClass(eDamageType.magic, attack.damMagic * dam, 0f, 0f, 0f));
                    }

                    if (attack.damIce > 0f)
                    {
                        incomingDamage.Add(new DamageClass(eDamageType.ice, attack.damIce * dam, attack.durIce, 0f, 0f));
                    }

                    if (attack.damLightning > 0f)
                    {
                        incomingDamage.Add(new DamageClass(eDamageType.lightning, attack.damLightning * dam, 0f, 0f, 0f));
                    }

                    if (incomingDamage.Count == 0)
                    {
                        incomingDamage.Add(new DamageClass(eDamageType.physic, dam, 0f, 0f, 0f));
                    }

                    sfxPlay(eEnemySoundType.impact);
                    float returnedDamage = remote.playerControl.GetHitByEnemy(this, incomingDamage);

                    // Life drain works from the damage the player reports back, not from the
                    // rolled damage.
                    if (returnedDamage > 0f && attack.lifeDrain > 0f)
                    {
                        DrainLife(returnedDamage);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Example: 40 damage with a lifeDrain of 0.25 restores 10 life, capped at lifeMax.
    /// </summary>
    private void DrainLife(float dam)
    {
        life += dam * attack.lifeDrain;

        if (life > lifeMax)
            life = lifeMax;
    }

    /// <summary>
    /// Adds or refreshes a timed modifier. A type that is already active is swapped in place: the
    /// old value is removed and the new one added, so effects of one type never stack. Only a brand
    /// new entry sets up aura visuals.
    /// </summary>
    public void AddModOverTime(eEnemyMod modType, float modValue, float modDuration, eAuraType newAuraType = eAuraType.none)
    {
        structModOverTime newMod;
        newMod = new structModOverTime();

        // An attack-range mod forces agro and sends the enemy straight into a rush.
        if (modType == eEnemyMod.attackRange)
        {
            AI.forcedAgro = true;
            AI.state = eEnemyState.rush;
            AI.doInit = true;
        }
        else if (modType == eEnemyMod.lifeReg)
        {
            // Healing mods are capped at 40% of the player's higher damMin per attack-speed value.
            // Example: melee 20/0.5 = 40 and ranged 30/1 = 30 cap the heal at 16.
            float avgDamageMelee = remote.playerControl.attack[(int)eAttackTypes.melee].damMin / remote.playerControl.attack[(int)eAttackTypes.melee].speed;
            float avgDamageRanged = remote.playerControl.attack[(int)eAttackTypes.ranged].damMin / remote.playerControl.attack[(int)eAttackTypes.ranged].speed;
            modValue = Mathf.Min(modValue, Mathf.Max(avgDamageMelee, avgDamageRanged) * 0.4f);
        }
        else if (modType == eEnemyMod.spendLife)
        {
            AI.spendLife = true;
        }
        else if (modType == eEnemyMod.explodeOnDeath)
        {
            EnableBuffFX(eEnemyBuffFX.explodeOnDeath);
        }

        newMod.type = modType;
        newMod.value = modValue;
        newMod.duration = modDuration;
        newMod.startTime = Time.time;
        newMod.auraType = newAuraType;

        // A replacement returns early, before the aura visuals below, so a refreshing aura keeps
        // its current plane or sphere.
        for (int i = 0; i < MoT.Count; i++)
        {
            if (MoT[i].type == newMod.type)
            {
                modifier[(int)MoT[i].type] -= MoT[i].value;
                UpdateComponents();
                MoT[i] = newMod;
                modifier[(int)MoT[i].type] += MoT[i].value;
                UpdateComponents();
                return;
            }
        }

        // UpdateComponents runs after every change to modifier so the live stats never lag behind
        // the slots.
        modifier[(int)modType] += newMod.value;
        UpdateComponents();

        MoT.Add(newMod);

        // An aura mod marks this enemy as an aura child. The immortal aura shows the sphere; other
        // auras show the plane with the aura's material, at double size when the aura is this
        // enemy's own.
        if (newAuraType != eAuraType.none)
        {
            isAuraChild = true;

            if (newAuraType == eAuraType.immortal)
            {
                auraSphere.SetActive(true);
                auraSphere.GetComponent<Renderer>().material.SetFloat("_Offset", Random.Range(0f, 1f));
            }
            else
            {
                auraPlane.transform.GetComponent<Renderer>().material = remote.gameControl.auraType[(int)newAuraType - 1];
                auraPlane.SetActive(true);
                if (auraType == newAuraType)
                    auraPlane.transform.localScale = new Vector3(2f, 2f, 2f);
                else
                    auraPlane.transform.localScale = new Vector3(1f, 1f, 1f);
                               
                auraPlane.transform.GetComponent<textureSheet_anim>().Initialize();
            }
        }
    }

    /// <summary>
    /// Removes expired timed mods, taking each stored value back out of modifier and undoing the
    /// visual or flag tied to that mod type. Looping backwards keeps RemoveAt from skipping
    /// entries.
    /// </summary>
    private void ModifyOverTime()
    {
        if (MoT.Count > 0)
        {
            for (int i = MoT.Count - 1; i >= 0; i--)
            {
                if (Time.time - MoT[i].startTime > MoT[i].duration)
                {
                    modifier[(int)MoT[i].type] -= MoT[i].value;
                    UpdateComponents();

                    if (MoT[i].auraType != eAuraType.none)
                    {
                        isAuraChild = false;
                        auraPlane.SetActive(false);
                        auraSphere.SetActive(false);
                    }

                    // The checks form one else-if chain, so each expiring entry undoes at most one
                    // of these side effects.
                    if (AI.enraged && MoT[i].type == eEnemyMod.damage)
                    {
                        DisableBuffFX(eEnemyBuffFX.enraged);
                        AI.enraged = false;
                    }
                    else if (AI.chilled)
                    {
                        if (MoT[i].type == eEnemyMod.speed || MoT[i].type == eEnemyMod.attackSpeed)
                        {
                            chilledMesh.SetActive(false);
                            dotActive[(int)eDamageType.ice] = false;

                            if (animator.GetFloat("speed") > 0f)
                                animator.SetFloat("speed", movement.animSpeed);

                            AI.chilled = false;
                        }
                    }
                    else if (AI.forcedAgro && MoT[i].type == eEnemyMod.attackRange)
                    {
                        AI.forcedAgro = false;
                    }
                    else if (MoT[i].type == eEnemyMod.speed && animator.GetFloat("speed") > 0f)
                    {
                        animator.SetFloat("speed", movement.animSpeed);
                    }
                    else if (MoT[i].type == eEnemyMod.spendLife)
                    {
                        AI.spendLife = false;
                    }
                    else if (MoT[i].type == eEnemyMod.explodeOnDeath)
                    {
                        DisableBuffFX(eEnemyBuffFX.explodeOnDeath);
                        AI.corpseExplosion = 0f;
                    }

                    MoT.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Ticks poison and bleeding at most once per dotInterval, spreads poison to nearby enemies by
    /// chance, and applies the summed damage through ApplyDamageToLife.
    /// </summary>
    private void GetDamageOverTime()
    {
        if (!AI.isAlive)
        {
            Debug.Log("Dead Enemy got Damage over Time");
            return;
        }

        // Damage is measured per second, so the elapsed time since the last tick scales it.
        // Example: 5 per second over 0.1 s gives 0.5.
        float timeDif = Time.time - lastDotTime;

        if (timeDif > dotInterval)
        {
            float[] damagePerTypeThisInterval = new float[2];
            float[] highestInfectPerType = new float[2];
            List<DamageClass> dotDamageList = new List<DamageClass>();

            lastDotTime = Time.time;

            // Finished effects are removed while their list is walked backwards; the remaining
            // ones add their share for this tick.
            for (int i = 0; i < 2; i++)
            {
                if (DoT[i].Count > 0)
                {
                    for (int k = DoT[i].Count - 1; k >= 0; k--)
                    {
                        if (Time.time - DoT[i][k].startTime > DoT[i][k].duration)
                        {
                            DoT[i].RemoveAt(k);
                        }
                        else
                        {
                            damagePerTypeThisInterval[i] += DoT[i][k].damage * timeDif;

                            // infectOther is a percent chance per tick per effect. A spread hits
                            // every other enemy in the normal list that has no active poison and
                            // is within the player's infection range.
                            if (Random.value < DoT[i][k].infectOther / 100f)
                            {
                                if (remote.spawnControl.enemies[(int)eEnemyList.active].Count > 0)
                                {
                                    if (DoT[i][k].infectOther > highestInfectPerType[i])
                                        highestInfectPerType[i] = DoT[i][k].infectOther;

                                    foreach (Enemy_Control checkedEnemy in remote.spawnControl.enemies[(int)eEnemyList.normal])
                                    {
                                        if (checkedEnemy != this && !checkedEnemy.dotActive[(int)eDamageType.poison] && Vector3.Distance(transform.position, checkedEnemy.transform.position) <= remote.playerControl.init.infectionRange)
                                        {
                                            dotDamageList.Clear();
                                            // Spread damage is always poison, equal to six seconds
                                            // of the source's damage spread over 6 seconds, and it
                                            // carries the highest infection chance seen so far so
                                            // it can keep spreading.
                                            dotDamageList.Add(new DamageClass(eDamageType.poison, DoT[i][k].damage * 6f, 6f, highestInfectPerType[i], 0f));
                                            checkedEnemy.GetDamage(dotDamageList);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            eDamageType saveType = eDamageType.physic;

            for (int i = 0; i < 2; i++)
            {
                switch (i)
                {
                    case 0:
                        saveType = eDamageType.poison;
                        break;
                    case 1:
                        saveType = eDamageType.bleeding;
                        break;
                }

                // Ticks below 1 go into smallDoT; damage is dealt once the carry plus the tick
                // reaches 1. Example: two ticks of 0.5 pay out 1.
                if (damagePerTypeThisInterval[i] > 0f)
                {
                    if (damagePerTypeThisInterval[i] < 1)
                    {
                        smallDoT[i] += damagePerTypeThisInterval[i];
                        damagePerTypeThisInterval[i] = 0;
                    }

                    if (smallDoT[i] + damagePerTypeThisInterval[i] >= 1)
                    {
                        float damOut = smallDoT[i] + damagePerTypeThisInterval[i];
                        smallDoT[i] = 0;
                        ApplyDamageToLife(new DamageClass(saveType, damOut, 0f, 0f, 0f));
                    }
                }
                else
                {
                    // A list that dealt nothing this tick clears the matching active flag.
                    dotActive[(int)saveType] = false;
                }
            }
        }
    }

    /// <summary>
    /// Sums the scale of every entry of the given type, so repeated types add up.
    /// </summary>
    private float GetDamageByType(List<DamageClass> damageList, eDamageType type)
    {
        float damScale = 0f;

        foreach (DamageClass damage in damageList)
        {
            if (damage.type == type)
                damScale += damage.scale;
        }

        return damScale;
    }

    /// <summary>
    /// Entry point for player attacks. Thorns are reflected first, then the hit may freeze, stun,
    /// knock back, scare or stagger the enemy, and finally the damage is applied through GetDamage.
    /// A dead enemy returns zero and ignores the hit.
    /// </summary>
    public Vector2 AttackFromPlayer(Player_Control attacker, List<DamageClass> incomingDamage, float stunChance = 0f, float knockBackChance = 0f, bool crit = false, float frozenChance = 0f)
    {
        if (!AI.isAlive)
            return new Vector2(0f, 0f);

        float phyDam = GetDamageByType(incomingDamage, eDamageType.physic);
        float firDam = GetDamageByType(incomingDamage, eDamageType.fire);
        float iceDam = GetDamageByType(incomingDamage, eDamageType.ice);
        float lngDam = GetDamageByType(incomingDamage, eDamageType.lightning);
        float magDam = GetDamageByType(incomingDamage, eDamageType.magic);
        float poiDam = GetDamageByType(incomingDamage, eDamageType.poison);

        if (phyDam + firDam + iceDam + magDam + poiDam + lngDam > 0f)
        {
            // The reflected share is damReflect times 50% of the physical damage, 30% of the fire,
            // ice, lightning and magic damage, and 10% of the poison damage (as a 6-second
            // effect). It is only sent to a living attacker.
            if (attack.damReflect > 0f)
            {
                List<DamageClass> ReflectDamageOut = new List<DamageClass>();
                ReflectDamageOut.Add(new DamageClass(eDamageType.physic, attack.damReflect * phyDam * 0.5f, 0f, 0f, 0f));
                ReflectDamageOut.Add(new DamageClass(eDamageType.fire, attack.damReflect * (firDam * 0.3f), 0f, 0f, 0f));
                ReflectDamageOut.Add(new DamageClass(eDamageType.ice, attack.damReflect * (iceDam * 0.3f), 0f, 0f, 0f));
                ReflectDamageOut.Add(new DamageClass(eDamageType.lightning, attack.damReflect * (lngDam * 0.3f), 0f, 0f, 0f));
                ReflectDamageOut.Add(new DamageClass(eDamageType.magic, attack.damReflect * (magDam * 0.3f), 0f, 0f, 0f));
                ReflectDamageOut.Add(new DamageClass(eDamageType.poison, attack.damReflect * (poiDam * 0.1f), 6f, 0f, 0f));

                if (attacker != null && attacker.life > 0f)
                    attacker.GetDamage(ReflectDamageOut, attack.mode);
            }

            // Freezing is checked before everything else and can override any state for non-unique
            // enemies. frozenChance is used as a fraction here, while the stun and knockback
            // chances below are divided by 100.
            if (quality != eEnemyQualityType.unique && Random.value < frozenChance * state[(int)eEnemyState.frozen].chance)
            {
                AI.state = eEnemyState.frozen;
                AI.doInit = true;
            }
            else if (AI.state != eEnemyState.frozen && AI.state != eEnemyState.stunned && AI.state != eEnemyState.knockBack)
            {
                // Reactions are tried in order (stun, knockback, flee, wake from observe, hit
                // reaction), and at most one applies; none applies while frozen, stunned or
                // knocked back.
                if (Random.value < (stunChance / 100f) * state[(int)eEnemyState.stunned].chance)
                {
                    AI.state = eEnemyState.stunned;
                    AI.doInit = true;
                }
                else if (Random.value < (knockBackChance / 100f) * state[(int)eEnemyState.knockBack].chance)
                {
                    AI.state = eEnemyState.knockBack;
                    AI.doInit = true;
                }
                else if (AI.state != eEnemyState.flee && !AI.forcedAgro && Random.value < state[(int)eEnemyState.flee].chance && quality == eEnemyQualityType.normal)
                {
                    AI.state = eEnemyState.flee;
                    AI.doInit = true;
                }
                else if (AI.state == eEnemyState.observe)
                {
                    AI.state = eEnemyState.goAgressive;
                    AI.doInit = true;
                }
                else if (AI.state != eEnemyState.hit && Random.value < state[(int)eEnemyState.hit].chance)
                {
                    AI.state = eEnemyState.hit;
                    AI.doInit = true;
                }
            }

            // The state change is only queued. The damage itself is applied immediately.
            GetDamage(incomingDamage, crit);
        }

        return new Vector2(phyDam - (phyDam * resistance[(int)eDamageType.physic]), phyDam - (phyDam * resistance[(int)eDamageType.fire]));
    }

    /// <summary>
    /// With the chance alertChance, wakes every observing living enemy in the active list within
    /// alertRange and sends it to goAgressive.
    /// </summary>
    private void AlertBuddies()
    {
        if (remote.gameControl.gameSettings.arcadeMode == eArcadeMode.arena) return; // in Arena there are no Buddies

        if (AI.alertRange > 0f && Random.value < AI.alertChance)
        {
            for (int i = 0; i < remote.spawnControl.enemies[(int)eEnemyList.active].Count; i++)
            {
                Enemy_Control checkEnemy = remote.spawnControl.enemies[(int)eEnemyList.active][i];

                if (checkEnemy != null && checkEnemy != this && checkEnemy.AI.isAlive && Vector3.Distance(transform.position, checkEnemy.transform.position) <= AI.alertRange)
                {
                    if (checkEnemy.AI.state == eEnemyState.observe)
                    {
                        checkEnemy.AI.state = eEnemyState.goAgressive;
                        checkEnemy.AI.doInit = true;
                    }
                }
                else if (!checkEnemy.AI.isAlive)
                {
                    Debug.Log("Dead Enemy was selected as Buddy");
                }
            }
        }
    }

    /// <summary>
    /// Applies a list of typed damage after resistance. Direct types go to life, poison and
    /// bleeding become damage-over-time entries, and ice may also chill. Damage at 0 or below after
    /// resistance is ignored.
    /// </summary>
    public void GetDamage(List<DamageClass> incomingDamage, bool crit = false, bool fromBait = false)
    {
        if (!AI.isAlive)
        {
            Debug.Log("Dead Enemy got Damage");
            return;
        }

        foreach (DamageClass currentDamage in incomingDamage)
        {
            // A fleeing or enraged enemy takes double damage.
            int damageMod = 1;

            if (AI.state == eEnemyState.flee || AI.enraged)
            {
                damageMod = 2;
            }

            float damageScale = currentDamage.scale * damageMod;
            float res = resistance[(int)currentDamage.type];

            // Resistance of 0.99 or more counts as immunity and gets no pierce. Example: a scale
            // of 50 while fleeing becomes 100, and a resistance of 0.25 then leaves 75.
            if (res < 0.99f)
            {
                res += remote.playerControl.pierceEnemyRes[(int)currentDamage.type];
            }

            damageScale -= res * damageScale;

            if (damageScale > 0f)
            {
                switch (currentDamage.type)
                {
                    case eDamageType.physic:
                    case eDamageType.fire:
                    case eDamageType.magic:
                        ApplyDamageToLife(new DamageClass(currentDamage.type, damageScale, 0f, 0f, 0f), false, crit);
                        break;
                    case eDamageType.poison:
                    case eDamageType.bleeding:
                        // duration must be above zero here, because the damage per second is the
                        // total divided by it. Example: 30 over 6 s gives 5 per second.
                        DoTClass newDoT = new DoTClass();
                        newDoT.type = currentDamage.type;
                        newDoT.startTime = Time.time;
                        newDoT.duration = currentDamage.duration;
                        newDoT.damage = damageScale / newDoT.duration;
                        newDoT.infectOther = currentDamage.infectOther;
                        if (newDoT.type == eDamageType.poison)
                        {
                            DoT[0].Add(newDoT);
                        }
                        else if (newDoT.type == eDamageType.bleeding)
                        {
                            DoT[1].Add(newDoT);
                        }
                        dotActive[(int)currentDamage.type] = true;
                        break;
                    case eDamageType.ice:
                        ApplyDamageToLife(new DamageClass(currentDamage.type, damageScale, 0f, 0f, 0f), false, crit);

                        // The chill is a roll against the chilled state's chance and lasts as long
                        // as the ice damage's duration.
                        if (Random.value < state[(int)eEnemyState.chilled].chance)
                        {
                            chilledMesh.SetActive(true);
                            dotActive[(int)eDamageType.ice] = true;
                            AddModOverTime(eEnemyMod.attackSpeed, -30f, currentDamage.duration);
                            // The speed slot starts at 1, so -0.3 leaves 0.7 of the rush speed and
                            // of the animation speed.
                            AddModOverTime(eEnemyMod.speed, -0.3f, currentDamage.duration);
                            AI.chilled = true;
                        }
                        break;
                    case eDamageType.lightning:
                        ApplyDamageToLife(new DamageClass(currentDamage.type, damageScale, 0f, 0f, 0f), false, crit);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Subtracts damage from life, updates the damage stats and the damage number, and kills the
    /// enemy at 0 life. Any call wakes an observing enemy that is ready to fight, even with zero
    /// damage.
    /// </summary>
    public void ApplyDamageToLife(DamageClass damage, bool fromSplinter = false, bool crit = false)
    {
        if (!AI.isAlive)
            return;

        if (AI.state == eEnemyState.observe && AI.readyToFight)
        {
            AI.state = eEnemyState.goAgressive;
            AI.doInit = true;
        }

        if (damage.scale == 0f)
            return;

        // Splinter damage can cause a hit reaction and does nothing against physical immunity.
        if (fromSplinter)
        {
            if (AI.state != eEnemyState.frozen && AI.state != eEnemyState.stunned && AI.state != eEnemyState.knockBack && AI.state != eEnemyState.hit && AI.state != eEnemyState.flee && Random.value < state[(int)eEnemyState.hit].chance)
            {
                AI.state = eEnemyState.hit;
                AI.doInit = true;
            }

            if (resistance[(int)eDamageType.physic] >= 0.99f)
            {
                Debug.Log("Splinter make no damage on Phys-Immune");
                return;
            }
        }

        float damFinal = damage.scale;
        // Hits below lvl/2, clamped between 1 and 20, are saved up. Example: at level 10 the
        // threshold is 5, so hits of 3 and 3 deal nothing, then 6.
        float ignoreLowDamage = Mathf.Clamp(lvl / 2f, 1f, 20f);

        if (damFinal < ignoreLowDamage)
        {
            saveSmallDamage += damFinal;
            damFinal = 0;
        }

        if (damFinal + saveSmallDamage >= ignoreLowDamage)
        {
            damFinal += saveSmallDamage;
            saveSmallDamage = 0f;

            // The stats count no more than the life that was left, so overkill is not counted.
            float damCounted = Mathf.Clamp(damFinal, 0, life);

            if (remote.playerControl.AI.attackMode == eAttackMode.ranged)
            {
                remote.gameControl.arcade.damTotalRanged += damCounted;

                if (remote.gameControl.gameSettings.arcadeMode != eArcadeMode.arena)
                    remote.gameControl.stats[remote.gameControl.arcade.stageIndex].damageOutRanged += damCounted;
            }
            else
            {
                remote.gameControl.arcade.damTotalMelee += damCounted;

                if (remote.gameControl.gameSettings.arcadeMode != eArcadeMode.arena)
                    remote.gameControl.stats[remote.gameControl.arcade.stageIndex].damageOutMelee += damCounted;
            }

            // The damage number shows the full amount including overkill.
            remote.gameControl.InitDamageMessage(transform.position, new DamageClass(damage.type, damFinal, 0f, 0f, 0f), crit);

            // With spendLife active, bleeding damage taken is also given to the player as life.
            if (AI.spendLife && damage.type == eDamageType.bleeding)
            {
                remote.playerControl.GetLife(damFinal);
            }

            life -= damFinal;

            if (life <= 0f)
            {
                life = 0f;
                Kill();
            }
        }
    }

    /// <summary>
    /// Starts the buff particles if they are stopped and always replays the buff sound for that
    /// type.
    /// </summary>
    private void EnableBuffFX(eEnemyBuffFX type)
    {
        if (!buffFX[(int)type].isPlaying)
        {
            buffFX[(int)type].Play();
        }

        audioBuffSFX.clip = sfxBuff[(int)type];
        audioBuffSFX.Play();
    }

    /// <summary>
    /// Stops the particle system only; the buff sound is left alone.
    /// </summary>
    private void DisableBuffFX(eEnemyBuffFX type)
    {
        buffFX[(int)type].Stop();
    }

    /// <summary>
    /// Called on the nearest listener when another enemy dies. A resurrector that is off cooldown,
    /// wins the chance roll and can see the corpse stores the dead enemy's data and switches to the
    /// skill state.
    /// </summary>
    public void OtherEnemyDied(Enemy_Control enemyDied)
    {
        switch (skill.type)
        {
            case eEnemySkillType.resurrect:
                // Already resurrected enemies are never raised again.
                if (Time.time - skill.lastCall > skill.resurrectInterval && !enemyDied.resurrected && Random.value < skill.resurrectChance && CheckLineOfSight(enemyDied.transform.position))
                {
                    skill.lastCall = Time.time;
                    skill.resurrectMonPos = enemyDied.transform.position;
                    skill.resurrectMonClass = enemyDied.monClass;
                    skill.resurrectMonLvl = enemyDied.lvl;
                    skill.resurrectMonQuality = enemyDied.quality;
                    AI.state = eEnemyState.skill;
                    AI.doInit = true;
                }
                break;
        }
    }

    /// <summary>
    /// Marks the enemy dead, releases its tile and tells the spawn and player controllers. A frozen
    /// enemy shatters, and Update then destroys it at once; otherwise the death animation plays and
    /// the corpse sequence in Update takes over.
    /// </summary>
    public void Kill()
    {
        AI.isAlive = false;
        chilledMesh.SetActive(false);
        Select(false);
        // The spawn controller is told before loot is dropped and before the player controller is
        // told.
        remote.spawnControl.EnemyDied(this);

        if (specialEffectDeath != null)
        {
            specialEffectDeath.SetActive(true);
            specialEffectDeath.GetComponent<SpecialEffect>().StartEffect();
        }

        remote.gameControl.PushSkillBoost(quality);
        goBuffFX.SetActive(false);
        visuals.SetActive(false);
        transform.GetComponent<Collider>().enabled = false;
        auraPlane.SetActive(false);
        auraSphere.SetActive(false);
        ClearTile(movement.tile);

        // A frozen death spawns the shatter FX for one second and keeps AI.frozen set, which makes
        // Update destroy the object on the next frame.
        if (AI.frozen)
        {
            Destroy(Instantiate(remote.spawnControl.frozenDeadFX, transform.position, transform.rotation), 1f);
        }
        else
        {
            freezeMesh.SetActive(false);
            animator.speed = 1f;
            animator.SetTrigger("dead");
            deathStartTime = Time.time;
        }

        sfxPlay(eEnemySoundType.die);

        // Loot is dropped at the death position using the loot type and level.
        remote.lootControl.DropLoot(TCtype, lvl, transform.position);

        remote.playerControl.EnemyDied(this);
    }

    /// <summary>
    /// Shows or hides the body. Hiding also clears the freeze and chill visuals, the outline and
    /// the aura visuals, and restarts the animator; showing a rushing enemy restores its walk
    /// animation.
    /// </summary>
    private void UpdateVisibility(bool isActive)
    {
        AI.isVisible = isActive;
        mesh.SetActive(isActive);
        rig.SetActive(isActive);
        visuals.SetActive(isActive);

        // While hidden the enemy is never shown as frozen, so a hidden frozen enemy runs its
        // animation again.
        if (!isActive)
        {
            chilledMesh.SetActive(false);
            freezeMesh.SetActive(false);
            animator.speed = 1f;
            AI.frozen = false;
            outline.SetActive(false);
            auraSphere.SetActive(false);
            auraPlane.SetActive(false);
        }
        else if (AI.state == eEnemyState.rush)
        {
            animator.SetFloat("speed", movement.animSpeed);
            animator.SetFloat("walkType", 1f);
        }
    }

    /// <summary>
    /// Casts a line between the two raised points against the colliders in the 512 layer mask; any
    /// hit blocks sight.
    /// </summary>
    public bool CheckLineOfSight(Vector3 target)
    {
        if (Physics.Linecast(transform.position + vec3Lift05, target + vec3Lift05, 512))
        {
            return false;
        }

        // Every clear cast refreshes lastTimeLoS, whatever the target, which keeps the enemy awake
        // in Update.
        AI.lastTimeLoS = Time.time;
        return true;
    }

    /// <summary>
    /// Points maxDistance away from fromPos through the enemy, then lets the dungeon shorten the
    /// straight tile run and returns the world position of the tile it reaches.
    /// </summary>
    private Vector3 getKnockBackPos(Vector3 fromPos, float maxDistance)
    {
        Vector3 goToPos = transform.position + maxDistance * (transform.position - fromPos).normalized;

        return Dungeon_Control.Tile2Pos(remote.dungeonControl.checkLinearTileDistance(movement.tile, Dungeon_Control.Pos2Tile(goToPos), (int)maxDistance), true);
    }

    /// <summary>
    /// Points maxDistance from the enemy toward goalPos, so a distance beyond the goal carries the
    /// ram past it.
    /// </summary>
    private Vector3 getRammingPos(Vector3 goalPos, float maxDistance)
    {
        Vector3 goToPos = transform.position + maxDistance * (goalPos - transform.position).normalized;

        return Dungeon_Control.Tile2Pos(remote.dungeonControl.checkLinearTileDistance(movement.tile, Dungeon_Control.Pos2Tile(goToPos), (int)maxDistance), true);
    }

    /// <summary>
    /// Non-ranged enemies always flee 8 units. Ranged ones keep the given distance, which the flee
    /// entry sets to 90% of attack range.
    /// </summary>
    private Vector3 getFleePos(Vector3 fromPos, float maxDistance)
    {
        if (attack.mode != eEnemyAttackMode.ranged)
            maxDistance = 8f;

        Vector3 goToPos = transform.position + maxDistance * (transform.position - fromPos).normalized;

        return Dungeon_Control.Tile2Pos(remote.dungeonControl.checkLinearTileDistance(movement.tile, Dungeon_Control.Pos2Tile(goToPos), (int)maxDistance), true);
    }

    /// <summary>
    /// Regenerates lifeReg per second of deltaTime, capped at lifeMax; it pauses while stunned.
    /// </summary>
    private void LifeRegeneration()
    {
        if (life < lifeMax && lifeReg > 0 && AI.state != eEnemyState.stunned)
        {
            life += lifeReg * deltaTime;

            if (life > lifeMax)
                life = lifeMax;
        }
    }

    /// <summary>
    /// Footsteps are only audible within visibleRange of the player.
    /// </summary>
    public void eventFootStep()
    {
        if (distanceToPlayer < AI.visibleRange)
        {
            sfxPlay(eEnemySoundType.step);
        }
    }

    /// <summary>
    /// Plays a random clip of the sound type on the speaker assigned to that type; an empty clip
    /// array plays nothing.
    /// </summary>
    private void sfxPlay(eEnemySoundType soundType)
    {
        int speaker = (int)soundClip[(int)soundType].speakerType;

        // A frozen death uses the spawn controller's shared shatter sounds in place of the
        // monster's own clips.
        if (soundType == eEnemySoundType.die && AI.frozen)
        {
            soundPlayer[speaker].speaker.clip = remote.spawnControl.frozenDeadSFX[Random.Range(0, remote.spawnControl.frozenDeadSFX.Length)];
            soundPlayer[speaker].speaker.Play();
        }
        else if (soundClip[(int)soundType].clip.Length > 0)
        {
            soundPlayer[speaker].speaker.clip = soundClip[(int)soundType].clip[Random.Range(0, soundClip[(int)soundType].clip.Length)];
            soundPlayer[speaker].speaker.Play();
        }        
    }

    /// <summary>
    /// Rebuilds every derived stat from init and modifier. It is called after each modifier change,
    /// so it must stay free of side effects beyond setting these values.
    /// </summary>
    private void UpdateComponents()
    {
        attack.damMax = init.damMax * modifier[(int)eEnemyMod.damage];
        attack.damMin = init.damMin * modifier[(int)eEnemyMod.damage];

        // An element the monster lacks (init 0) uses the modifier itself once the modifier is
        // above 1. Example: a fire aura of 0.5 makes the slot 1.5, giving damFire 1.5 with no
        // base, or 0.6 with a base of 0.4.
        if (modifier[(int)eEnemyMod.damIce] > 1f && init.damIce == 0f)
        {
            attack.damIce = modifier[(int)eEnemyMod.damIce];
        }
        else
        {
            attack.damIce = init.damIce * modifier[(int)eEnemyMod.damIce];
        }

        if (modifier[(int)eEnemyMod.damLightning] > 1f && init.damLightning == 0f)
        {
            attack.damLightning = modifier[(int)eEnemyMod.damLightning];
        }
        else
        {
            attack.damLightning = init.damLightning * modifier[(int)eEnemyMod.damLightning];
        }

        if (modifier[(int)eEnemyMod.damFire] > 1f && init.damFire == 0f)
        {
            attack.damFire = modifier[(int)eEnemyMod.damFire];
        }
        else
        {
            attack.damFire = init.damFire * modifier[(int)eEnemyMod.damFire];
        }

        attack.damBleeding = init.damBleeding * modifier[(int)eEnemyMod.damBleeding];

        if (modifier[(int)eEnemyMod.damPoison] > 1f && init.damPoison == 0f)
        {
            attack.damPoison = modifier[(int)eEnemyMod.damPoison];
        }
        else
        {
            attack.damPoison = init.damPoison * modifier[(int)eEnemyMod.damPoison];
        }

        if (modifier[(int)eEnemyMod.damMagic] > 1f && init.damMagic == 0f)
        {
            attack.damMagic = modifier[(int)eEnemyMod.damMagic];
        }
        else
        {
            attack.damMagic = init.damMagic * modifier[(int)eEnemyMod.damMagic];
        }

        // The rating is truncated to an int after scaling.
        attack.rating = (int)(init.attackRating * modifier[(int)eEnemyMod.attackRating]);
        attack.speed = init.attackSpeed * modifier[(int)eEnemyMod.attackSpeed];

        // Attacks never resolve faster than 0.2 seconds after they start.
        if (attack.speed < 0.2f)
            attack.speed = 0.2f;

        defense.rating = (int)(init.defense * modifier[(int)eEnemyMod.defense]);

        // Without a base block chance, any modifier other than 1 gives a block chance of 1% per
        // modifier point. Example: a block aura adding 50 makes the slot 51, which is 0.51 before
        // the cap.
        if (modifier[(int)eEnemyMod.ctB] != 1f && init.CtB == 0f)
        {
            defense.toBlock = 0.01f * modifier[(int)eEnemyMod.ctB];
        }
        else
        {
            defense.toBlock = init.CtB * modifier[(int)eEnemyMod.ctB];
        }

        // The cap depends on this enemy's own aura: 0.75 for immortal and 0.35 otherwise.
        if (auraType == eAuraType.immortal)
        {
            if (defense.toBlock > 0.75f)
                defense.toBlock = 0.75f;
        }
        else if (defense.toBlock > 0.35f)
            defense.toBlock = 0.35f;

        // rushSpeed and animSpeed both follow the speed slot, so a slow reduces the walking
        // animation along with the movement.
        movement.rushSpeed = init.rushSpeed * modifier[(int)eEnemyMod.speed];
        movement.animSpeed = modifier[(int)eEnemyMod.speed];

        // agroRange and attack range below are floored at 1 unit.
        AI.agroRange = init.agroRange * modifier[(int)eEnemyMod.agroRange];

        if (AI.agroRange < 1.0f) AI.agroRange = 1.0f;

        attack.range = init.attackRange * modifier[(int)eEnemyMod.attackRange];

        if (attack.range < 1.0f) attack.range = 1.0f;

        // Healing is additive: the lifeReg slot starts at 0 and aura heals add to it.
        lifeReg = init.lifeReg + modifier[(int)eEnemyMod.lifeReg];

        // Without a base reflect, thorns give 0.1 per modifier point whenever the slot is not 1.
        if (modifier[(int)eEnemyMod.thorns] != 1f && init.damageReflect == 0f)
        {
            attack.damReflect = 0.1f * modifier[(int)eEnemyMod.thorns];
        }
        else
        {
            attack.damReflect = init.damageReflect * modifier[(int)eEnemyMod.thorns];
        }

        // The explodeOnDeath slot starts at 0, so the corpse explosion stays off until a mod adds
        // to it.
        AI.corpseExplosion = modifier[(int)eEnemyMod.explodeOnDeath];
    }

    /// <summary>
    /// Shows the debug sphere with the material for the given enemy list, only while the game's
    /// enemy list display is on.
    /// </summary>
    public void SetDebugSphere(eEnemyList type, bool active = true)
    {
        if (remote.gameControl.showEnemyList)
        {
            debugSphere.SetActive(active);
            debugSphere.GetComponent<Renderer>().material = remote.gameControl.debugMat[(int)type];
        }
    }

    /// <summary>
    /// Only rare enemies in arena mode can carry a multiplier, while fewer than three positions are
    /// registered and on a 25% roll.
    /// </summary>
    public bool hasMultiplier;

    /// <summary>
    /// Sets up the enemy after spawning; monClass and quality must be set beforehand. The steps are
    /// ordered: references, animator, modifier slots, audio, movement and sector parent, tagged
    /// children, buff FX, materials, base stats, state table and AI, and finally hidden visuals and
    /// UpdateComponents to fill the live stats.
    /// </summary>
    public void Initialize(Player_Control mainPlayer, missileControl refMisControl, EnemyQualityClass qualityScale)
    {
        // GameObjects         
        remote.playerControl = mainPlayer;
        remote.missControl = refMisControl;

        // The other controllers are looked up by type rather than passed in.
        remote.dungeonControl = InstanceFinder.Find<Dungeon_Control>();
        remote.gameControl = InstanceFinder.Find<Game_Control>();
        remote.spawnControl = InstanceFinder.Find<Spawn_Control>();
        remote.lootControl = InstanceFinder.Find<floorLoot>();
        remote.grenadeControl = InstanceFinder.Find<Grenade_Control>();

        // Animation
        animator = GetComponent<Animator>();
        animator.SetFloat("speed", 0.0f);
        animator.SetFloat("walkType", 0f);

        // Modifier        
        modifier = new float[eEnemyModNames.Length];

        // Additive slots (lifeReg, explodeOnDeath) start at 0 and multiplicative ones at 1, so
        // UpdateComponents gives the base stats when no mods are active.
        for (int i = 0; i < modifier.Length; i++)
        {
            if (i == (int)eEnemyMod.lifeReg || i == (int)eEnemyMod.explodeOnDeath)
                modifier[i] = 0f;
            else
                modifier[i] = 1f;
        }

        MoT = new List<structModOverTime>();

        // SFX
        soundPlayer = new SoundPlayer[eEnemySpeakerTypeNames.Length];

        // Each speaker gets its own AudioSource on this object, set up through the game's action
        // mixer.
        for (int i = 0; i < eEnemySpeakerTypeNames.Length; i++)
        {
            soundPlayer[i].speakerType = (eEnemySpeakerType)i;
            soundPlayer[i].speaker = gameObject.AddComponent<AudioSource>();
            remote.gameControl.SetupAudioSource(soundPlayer[i].speaker, eAudioMixerType.Action, true);
        }

        soundClip = new SoundClip[eEnemySoundTypeNames.Length];

        // Clips are copied per sound type from the monster class, which must hold one entry for
        // each eEnemySoundType.
        for (int i = 0; i < eEnemySoundTypeNames.Length; i++)
        {
            soundClip[i].soundType = (eEnemySoundType)i;
            soundClip[i].speakerType = monClass.soundClip[i].speakerType;
            soundClip[i].clip = monClass.soundClip[i].clip;
        }

        audioBuffSFX = gameObject.AddComponent<AudioSource>();
        remote.gameControl.SetupAudioSource(audioBuffSFX, eAudioMixerType.Action, true);

        sfxBuff = remote.spawnControl.buffSFX;

        // Movement
        movement.path = new List<Vector2Int>();
        // The starting tile and sector come from the spawn position; the enemy is parented under
        // that sector's logic object.
        movement.AStarDepth = monClass.AStarDepth;
        movement.tile = Dungeon_Control.Pos2Tile(transform.position);
        movement.sectorNow = remote.dungeonControl.activeTileMap[movement.tile.x, movement.tile.y].sector;
        movement.sectorLast = movement.sectorNow;
        transform.parent = remote.dungeonControl.activeSectors[movement.sectorNow].LOGIC.transform;
        gameCam = remote.gameControl.gameCam.GetComponent<Camera>();

        // Components
        var objs = GetComponentsInChildren<Transform>();

        // Child objects are found by tag. Weapon and shield pivots get a random prop from the
        // monster class, and the effect objects start hidden.
        foreach (Transform obj in objs)
        {
            switch (obj.tag)
            {

                case "specialEffectDeath":
                    specialEffectDeath = obj.gameObject;
                    specialEffectDeath.SetActive(false);
                    break;
                case "outline":
                    outline = obj.gameObject;
                    outline.transform.GetComponent<Renderer>().material.SetColor("_Color", qualityScale.outlineColor);
                    outline.SetActive(false);
                    break;
                case "fxChilled":
                    chilledMesh = obj.gameObject;
                    chilledMesh.SetActive(false);
                    break;
                case "fxFreeze":
                    freezeMesh = obj.gameObject;
                    freezeMesh.SetActive(false);
                    break;
                case "visuals":
                    visuals = obj.gameObject;
                    break;
                case "rig":
                    rig = obj.gameObject;
                    break;
                case "mesh":
                    mesh = obj.gameObject;
                    break;
                case "pivot1Hand":
                    GameObject gObj = Instantiate(monClass.item1Hand[Random.Range(0, monClass.item1Hand.Length)]);
                    gObj.transform.parent = obj.transform;
                    gObj.transform.position = obj.position;
                    gObj.transform.rotation = obj.rotation;
                    break;
                case "pivotShield":                    
                    GameObject gObj2 = Instantiate(monClass.itemShield[Random.Range(0, monClass.itemShield.Length)]);
                    gObj2.transform.parent = obj.transform;
                    gObj2.transform.position = obj.position;
                    gObj2.transform.rotation = obj.rotation;
                    break;
                case "auraPlane":
                    auraPlane = obj.gameObject;
                    auraPlane.SetActive(false);
                    break;

                case "fxSphere":
                    auraSphere = obj.gameObject;
                    auraSphere.SetActive(false);
                    break;
                case "debugSphere":
                    debugSphere = obj.gameObject;
                    debugSphere.SetActive(false);
                    break;

                case "pivotBuffFX":
                    goBuffFX = obj.gameObject;
                    break;
            }
        }

        // One copy of each shared buff FX prefab is placed at the buff pivot; the index matches
        // eEnemyBuffFX, which EnableBuffFX and DisableBuffFX rely on.
        goBuff = new GameObject[remote.spawnControl.buffFX.Length];
        buffFX = new ParticleSystem[remote.spawnControl.buffFX.Length];

        for (int i = 0; i < remote.spawnControl.buffFX.Length; i++)
        {
            goBuff[i] = Instantiate(remote.spawnControl.buffFX[i]);
            goBuff[i].transform.parent = goBuffFX.transform;
            goBuff[i].transform.localPosition = Vector3.zero;
            buffFX[i] = goBuff[i].transform.GetComponent<ParticleSystem>();
        }

        // Material-Settings
        difMat = new List<Material>();

        // Only materials that use the diffuse enemy shader are collected for the quality effect;
        // any material named outline takes the quality colour.
        foreach (Material mat in mesh.GetComponent<Renderer>().materials)
        {
            if (mat.shader.name == "shader/enemy_dif")
            {
                difMat.Add(mat);
            }

            if (mat.name == "outline")
            {
                mat.SetColor("_Color", qualityScale.outlineColor);
            }
        }

        // Champion and rare enemies get the quality FX shader and colour and are scaled up by 25
        // to 35 percent.
        if (quality == eEnemyQualityType.champion || quality == eEnemyQualityType.rare)
        {
            foreach (Material mat in difMat)
            {
                mat.shader = qualityScale.fxShader;
                mat.SetColor("_fxColor", qualityScale.fxColor);
                mat.SetFloat("_fxStrength", qualityScale.fxStrength);
            }

            float scale = Random.Range(1.25f, 1.35f);
            transform.localScale = new Vector3(scale, scale, scale);
        }

        // init-Values
        if (string.IsNullOrEmpty(nameID))
            nameID = monClass.NameID;

        // Example: an xp of 10 with class factor 1.5 and quality factor 2 gives 15 and then 30.
        xp = (int)(xp * monClass.experience);
        xp = (int)(xp * qualityScale.experience);

        // The inspector lifeMax is scaled by a random factor between the class's lifeMin and
        // lifeMax and then by quality, and the enemy starts at full life.
        lifeMax = lifeMax * Random.Range(monClass.lifeMin, monClass.lifeMax);
        lifeMax = lifeMax * qualityScale.life;
        life = lifeMax;

        // The quality regeneration bonus is added, not multiplied.
        init.lifeReg = monClass.lifeReg + qualityScale.regeneration;

        dotActive = new bool[eDamageTypeNames.Length];

        // Rush speed varies by 10% either way per enemy before the quality factor.
        init.rushSpeed = monClass.rushSpeed * Random.Range(0.9f, 1.1f);
        init.rushSpeed *= qualityScale.rushSpeed;
        movement.animSpeed = 1.0f;

        attack.mode = monClass.attackMode;

        attack.grenadeType = monClass.grenadeType;
        attack.grenadeEffectRadiusMin = monClass.grenadeEffectRadiusMin;
        attack.grenadeEffectRadiusMax = monClass.grenadeEffectRadiusMax;

        // The inspector damMin is scaled by class and quality with a floor of 1, and damMax is
        // raised to damMin if it ends up lower.
        init.damMin *= monClass.damMin;
        init.damMin *= qualityScale.damage;

        if (init.damMin < 1f)
            init.damMin = 1f;

        init.damMax *= monClass.damMax;
        init.damMax *= qualityScale.damage;

        if (init.damMax < init.damMin)
            init.damMax = init.damMin;

        attack.CtC = monClass.CtC + qualityScale.chanceToCrit;

        // The attack rating is scaled by class and then by quality, with truncation to int after
        // each step.
        init.attackRating = (int)(monClass.attRating * init.attackRating);
        init.attackRating = (int)(init.attackRating * qualityScale.attackRating);
        init.attackRange = monClass.attRange;
        init.attackSpeed = monClass.attSpeed;
        init.attackSpeed *= qualityScale.attackSpeed;

        attack.rate = monClass.attFrequency;
        attack.rate *= qualityScale.attackRate;
        attack.lifeDrain = monClass.lifeDrain;

        init.damFire = monClass.damFire;
        attack.durFire = monClass.durFire;
        init.damIce = monClass.damIce;
        attack.durIce = monClass.durIce;
        init.damLightning = monClass.damLightning;
        init.damPoison = monClass.damPoison;
        attack.durPoison = monClass.durPoison;
        init.damBleeding = monClass.damBleeding;
        attack.durBleeding = monClass.durBleeding;
        init.damMagic = monClass.damMagic;
        attack.durMagic = monClass.durMagic;
        attack.damDeath = monClass.damDeath;

        init.damageReflect = monClass.damReflect;
        attack.missileFX = monClass.missileFX;

        // Index 0 holds poison and index 1 bleeding, the same order GetDamage and
        // GetDamageOverTime use.
        DoT = new List<DoTClass>[2];
        DoT[0] = new List<DoTClass>();
        DoT[1] = new List<DoTClass>();

        smallDoT = new float[2];
        // Damage over time ticks at most ten times per second.
        dotInterval = 0.1f;

        init.defense = (int)(monClass.defenseRating * init.defense);
        init.defense = (int)(init.defense * qualityScale.defenseRating);

        init.CtB = monClass.toBlock + qualityScale.chanceToBlock;

        defense.damDec = monClass.damDecrease;

        // Each resistance takes the value for the current difficulty from the class table.
        resistance = new float[monClass.resist.Length];
        for (int i = 0; i < monClass.resist.Length; ++i)
        {
            resistance[i] = monClass.resist[i].strength[(int)remote.gameControl.arcade.difficulty];
        }

        // The state table copies duration, delay and chance for every eEnemyState from the class.
        state = new StateMachine[eEnemyStateNames.Length];

        for (int i = 0; i < eEnemyStateNames.Length; i++)
        {
            state[i].stateType = (eEnemyState)i;
            state[i].defaultDuration = monClass.state[i].duration;
            state[i].delay = monClass.state[i].delay;
            state[i].chance = monClass.state[i].chance;
        }

        // The attack delay comes from the attack frequency, not from the class's state table.
        state[(int)eEnemyState.attack].delay = attack.rate;

        // The quality can multiply the chance of listed states, making some enemies easier or
        // harder to stun, freeze or scare.
        if (qualityScale.enemyState != null && qualityScale.enemyState.Length > 0)
        {
            for (int i = 0; i < qualityScale.enemyState.Length; i++)
            {
                state[(int)qualityScale.enemyState[i].state].chance *= qualityScale.enemyState[i].multiplier;
            }
        }

        skill.resurrectChance = monClass.skill.resurrectChance + qualityScale.resurrectAbilityAdd;
        skill.resurrectInterval = monClass.skill.resurrectInterval;
        skill.type = monClass.skill.type;

        AI.isAlive = true;
        AI.visibleRange = monClass.AI.visibleRange;
        AI.spotRange = monClass.AI.spotRange * qualityScale.spotRange;
        AI.chanceToSpot = monClass.AI.chanceToSpot * qualityScale.chanceToSpot;
        init.agroRange = monClass.AI.agroRange * qualityScale.agroRange;
        AI.agroDuration = monClass.AI.agroDuration * qualityScale.agroDuration;
        AI.spotInterval = monClass.AI.spotInterval;
        AI.rushRange = monClass.AI.rushRange * qualityScale.rushRange;
        AI.firstAgro = true;
        // Every enemy starts in observe with its first agro pending.
        AI.state = eEnemyState.observe;

        // Resurrectors always listen for deaths, even when their class does not.
        if (monClass.AI.listenToOtherDied || skill.resurrectChance > 0f)
            AI.listenToOtherDied = true;

        AI.alertRange = monClass.AI.alertRange;
        AI.alertChance = monClass.AI.alertChance * qualityScale.alertChance;

        if (remote.gameControl.gameSettings.arcadeMode == eArcadeMode.arena && quality == eEnemyQualityType.rare)
        {
            if (remote.gameControl.arenaMultiplierPos.Count < 3 && Random.value < 0.25f)
                hasMultiplier = true;
        }

        // The enemy starts hidden until Update finds it inside the targetable view;
        // UpdateComponents runs last because the init values and slots must be complete first.
        UpdateVisibility(false);
        UpdateComponents();
    }

    /// <summary>
    /// Sets up the aura an enemy emits and maps the aura type to the modifier slot it feeds. The
    /// first pulse comes auraDelay seconds later because auraLastTime starts now.
    /// </summary>
    public void InitAura(eAuraType type, float value, float range)
    {
        auraType = type;
        auraValue = value;
        auraRange = range;

        switch (type)
        {
            case eAuraType.heal:
                auraMod = eEnemyMod.lifeReg;
                break;

            case eAuraType.damage:
                auraMod = eEnemyMod.damage;
                break;

            case eAuraType.defense:
                auraMod = eEnemyMod.defense;
                break;

            case eAuraType.speed:
                auraMod = eEnemyMod.speed;
                break;

            case eAuraType.fire:
                auraMod = eEnemyMod.damFire;
                break;

            case eAuraType.ice:
                auraMod = eEnemyMod.damIce;
                break;

            case eAuraType.poison:
                auraMod = eEnemyMod.damPoison;
                break;

            case eAuraType.immortal:
                auraMod = eEnemyMod.ctB;
                break;

            case eAuraType.thorns:
                auraMod = eEnemyMod.thorns;
                break;
        }

        // A random offset on the sphere material keeps several immortal spheres from animating in
        // sync.
        auraLastTime = Time.time;
        auraSphere.GetComponent<Renderer>().material.SetFloat("_Offset", Random.Range(0f, 1f));
    }

    /// <summary>
    /// Sorts nearest to the player first.
    /// </summary>
    public static int CompareAIDist(Enemy_Control a, Enemy_Control b)
    {
        return a.distanceToPlayer.CompareTo(b.distanceToPlayer);
    }

    /// <summary>
    /// Sorts nearest first, and on equal distance the lower life first.
    /// </summary>
    public static int CompareAIDistHP(Enemy_Control a, Enemy_Control b)
    {
        int compare = a.distanceToPlayer.CompareTo(b.distanceToPlayer);

        if (compare == 0)
            return a.life.CompareTo(b.life);
        else
            return compare;
    }

    /// <summary>
    /// Sorts lowest life first.
    /// </summary>
    public static int CompareAILife(Enemy_Control a, Enemy_Control b)
    {
        return a.life.CompareTo(b.life);
    }

    /// <summary>
    /// Sorts lowest sortWeight first, meaning close enemies the player is facing.
    /// </summary>
    public static int CompareWeight(Enemy_Control a, Enemy_Control b)
    {
        return a.sortWeight.CompareTo(b.sortWeight);
    }

    /// <summary>
    /// The parameters are swapped, so this sorts the highest helpDistance first.
    /// </summary>
    public static int CompareHelpDist(Enemy_Control b, Enemy_Control a)
    {
        return a.helpDistance.CompareTo(b.helpDistance);
    }
}
