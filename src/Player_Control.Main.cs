using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's scene values, its frame loop (walking, joystick steering, attacking) and taking
/// damage. HitEnemy, targeting and life rules are in the other half, Player_Control.cs.
/// </summary>
public partial class Player_Control : MonoBehaviour
{
    [Header("Basic Stats")]
    public int lvl;
    public int xp;
    public float life;
    public float lifeMax;
    public float lifeReg;
    public float lifeRegInterval;
    private float lifeRegIntervalLastTime;
    public float walkSpeed;
    public float cooldownPortal;

    [Header("Potion")]
    public PotionComponent potion;
    [System.Serializable]
    public struct PotionComponent
    {
        public float life;
        public float lifeMax;
        public float lifeReg;     // tenths of the capacity refilled per kill
        public float pullSize;    // sips in a full potion
        public float autoRefill;  // per second
    }
    public float potionRefillPerHit;

    [Header("AI-Behaviour")]
    public PlayerBehaviour AI;
    [System.Serializable]
    public struct PlayerBehaviour
    {
        public bool dead;
        public ePlayerState state;
        public eAttackMode attackMode;
        public bool attackStarted;
        public bool attackEnding;
        public bool currentAttackIsAutoAttack;
        public float meleeRange;
        public float pierceChance;
        public float autofightStyle;
        public bool autoHealActive;
        public float autoHealPercent;
        public bool haveNextTargetEnemy;
        public Enemy_Control nextTargetEnemy;
        public bool hasShield;
    }

    [Header("Offensive Stats")]
    // Indexed by eAttackMode: fist, melee, ranged.
    public AttackComponent[] attack;
    [System.Serializable]
    public struct AttackComponent
    {
        public float rating;
        public float speed;  // seconds a swing
        public float damMin;
        public float damMax;
        public float critChance;
        public float critDamage;
        public float damFire;
        public float damFireMax;
        public float damMagic;
        public float damIce;
        public float damIceMax;
        public float damPoison;
        public float damLightning;
        public float damLightningMax;
        public float chanceBleeding;
        public float lifeLeech;
        public float knockBack;
        public float stunChance;
    }
    public CastComponent cast;
    [System.Serializable]
    public struct CastComponent
    {
        public float attackRating;
        public float force;
    }
    // Indexed by eCompType: x and y are a bonus or its range.
    public Vector2[] component;
    // Indexed by eDamageType.
    public float[] pierceEnemyRes;
    public bool critHappened;

    public EquipComponent[] attEquip;
    [System.Serializable]
    public struct EquipComponent
    {
        public bool weapon;
        public bool twoHand;
        public eWeaponType weaponType;
    }

    [Header("Defensive Stats")]
    public DefenseComponent defense;
    [System.Serializable]
    public struct DefenseComponent
    {
        public int rating;
        public float targetDefenseDecTotal;
        public float targetDefenseDecMelee;
        public float targetDefenseDecRanged;
        public float attackRateDecTotal;
        public float attackRateDecMelee;
        public float attackRateDecRanged;
        public float blockChance;
        public float blockDelay;
        public float blockLastTime;
    }
    public strInit init;
    [System.Serializable]
    public struct strInit
    {
        public float maxTarDefDecrease;
        public float maxTarAttDecrease;
        public float bleedingStrength;
        public float infectionRange;
    }

    [Header("Targeting")]
    public float weightDirection;
    public float weightDistance;
    // Indexed by eTargetingWeight.
    public float[] targetWeightDirection;
    public float[] targetWeightDistance;

    public List<UserAttack> userAttackList = new List<UserAttack>();

    public struct strQueuedTarget
    {
        public eQueuedTargetType type;
        public Vector2Int pos;
        public NPC npc;
        public TriggerClass trigger;
    }
    private strQueuedTarget queuedTarget;
    private List<Vector2Int> path = new List<Vector2Int>();
    private Enemy_Control userAttackEnemy;
    private Enemy_Control attackTarget;
    private UserAttack attackUserAttack;
    private float attackStartTime;
    private bool joystickActive;
    private Vector3 joystickDirection;

    [Header("Life Bar")]
    public Material lifeMat;
    public Material potionMat;
    public Color lifebarColor;
    public Renderer deathScreen;

    private static readonly string[] eDamageTypeNames = System.Enum.GetNames(typeof(eDamageType));
    private static readonly string[] ePlayerSpeakerTypeNames = System.Enum.GetNames(typeof(ePlayerSpeakerType));

    // Indexed by ePlayerSoundType; filled by the scene.
    public SoundClip[] soundClip;
    [System.Serializable]
    public struct SoundClip
    {
        public ePlayerSpeakerType speakerType;
        public AudioClip[] clip;
    }
    private SoundPlayer[] soundPlayer;
    private struct SoundPlayer
    {
        public ePlayerSpeakerType speakerType;
        public AudioSource speaker;
    }

    public RemoteScript remote;
    public struct RemoteScript
    {
        public Game_Control gameControl;
        public Dungeon_Control dungeonControl;
        public Spawn_Control spawnControl;
        public GUI_Inventory inventoryControl;
        public Target_Control targetControl;
        public Input_Control inputControl;
    }

    public void Initialize()
    {
        remote.gameControl = InstanceFinder.Find<Game_Control>();
        remote.dungeonControl = InstanceFinder.Find<Dungeon_Control>();
        remote.spawnControl = InstanceFinder.Find<Spawn_Control>();
        remote.inventoryControl = InstanceFinder.Find<GUI_Inventory>();
        remote.targetControl = InstanceFinder.Find<Target_Control>();
        remote.inputControl = InstanceFinder.Find<Input_Control>();

        soundPlayer = new SoundPlayer[ePlayerSpeakerTypeNames.Length];
        for (int i = 0; i < soundPlayer.Length; i++)
        {
            soundPlayer[i].speakerType = (ePlayerSpeakerType)i;
            soundPlayer[i].speaker = gameObject.AddComponent<AudioSource>();
            remote.gameControl.SetupAudioSource(soundPlayer[i].speaker, eAudioMixerType.Action, true);
        }

        life = lifeMax;
        potion.life = potion.lifeMax;
        AdjustAutoTargeting(eTargetingWeight.med, eTargetingWeight.min);
        UpdateLifeBar();
        updatePotionBar();
        UpdateDeathScreen();
    }

    void Update()
    {
        if (AI.dead)
            return;

        LifeRegeneration();

        if (AI.attackStarted)
        {
            // The swing lands after attack[mode].speed seconds. A queued cast or ranged skill is
            // passed in; a queued melee skill is taken by HitEnemy itself.
            if (Time.time - attackStartTime > attack[(int)AI.attackMode].speed)
            {
                AI.attackStarted = false;
                AI.attackEnding = true;
                HitEnemy(attackTarget, attackUserAttack);
                if (attackUserAttack != null && userAttackList.Count > 0 && userAttackList[0] == attackUserAttack)
                {
                    RemoveUserAttack(false);
                }
            }
            return;
        }

        if (AI.attackEnding)
        {
            AI.attackEnding = false;
            AI.state = ePlayerState.idle;
            remote.inputControl.backFromAttack = true;
            // The next attack starts a frame later, so a joystick waiting for this one moves first.
            return;
        }

        if (joystickActive)
        {
            // Steering lasts while Input_Control holds the joystick; a dead player or a message
            // drops the hold.
            if (remote.inputControl.joystickColPressed)
                MoveJoystick();
            else
                initJoystickStop();
        }
        else if (userAttackList.Count > 0)
        {
            Enemy_Control target = userAttackEnemy != null ? userAttackEnemy : ChooseAttacker();
            if (target == null)
            {
                // A skill without a target is dropped, so the button can queue it again.
                RemoveUserAttack(false);
            }
            else
            {
                Engage(target, userAttackList[0], false);
            }
        }
        else if (queuedTarget.type != eQueuedTargetType.none)
        {
            if (!WalkPath())
            {
                queuedTarget.type = eQueuedTargetType.none;
            }
        }
        else if (userAttackEnemy != null)
        {
            Engage(userAttackEnemy, null, false);
        }
        else if (remote.spawnControl.enemies[(int)eEnemySpawnType.fighting].Count > 0)
        {
            Enemy_Control target = ChooseAttacker();
            if (target != null)
            {
                AI.nextTargetEnemy = target;
                AI.haveNextTargetEnemy = true;
                Engage(target, null, true);
            }
        }
        else if (AI.state == ePlayerState.walk)
        {
            AI.state = ePlayerState.idle;
        }
    }

    /// <summary>
    /// Walks into reach of the enemy (melee range, or 20 for ranged attacks and casts), then
    /// starts a swing or a cast at it.
    /// </summary>
    private void Engage(Enemy_Control enemy, UserAttack newUserAttack, bool autoAttack)
    {
        eAttackMode mode = newUserAttack != null ? newUserAttack.attackMode : GetAttackMode(enemy);
        float reach = AI.meleeRange;
        if (mode == eAttackMode.ranged || (newUserAttack != null && newUserAttack.isCast))
        {
            reach = 20f;
        }

        if (Vector3.Distance(transform.position, enemy.transform.position) > reach)
        {
            Vector2Int enemyTile = enemy.movement.tile;
            if (path.Count == 0 || path[path.Count - 1] != enemyTile)
            {
                path = remote.dungeonControl.MakePath(transform.position, Dungeon_Control.Tile2Pos(enemyTile), 0);
            }
            WalkPath();
            return;
        }

        path.Clear();
        AI.attackMode = mode;
        AI.currentAttackIsAutoAttack = autoAttack;
        AI.attackStarted = true;
        attackTarget = enemy;
        attackStartTime = Time.time;
        // A melee skill stays queued for HitEnemy to take; casts and ranged skills are passed in.
        attackUserAttack = (newUserAttack != null && (newUserAttack.isCast || mode == eAttackMode.ranged)) ? newUserAttack : null;

        if (newUserAttack != null)
            AI.state = newUserAttack.isCast ? ePlayerState.castAttack : ePlayerState.skill;
        else if (mode == eAttackMode.ranged)
            AI.state = ePlayerState.rangedAttack;
        else
            AI.state = ePlayerState.meleeAttack;

        LookAt(enemy.transform.position);
        sfxPlay(ePlayerSoundType.attack);
    }

    /// <summary>
    /// Steps along the path; false once it is walked or there is none.
    /// </summary>
    private bool WalkPath()
    {
        if (path.Count == 0)
        {
            AI.state = ePlayerState.idle;
            return false;
        }

        Vector3 goal = Dungeon_Control.Tile2Pos(path[0], true);
        Vector3 toGoal = new Vector3(goal.x - transform.position.x, 0f, goal.z - transform.position.z);
        float step = walkSpeed * Time.deltaTime;
        AI.state = ePlayerState.walk;

        if (toGoal.magnitude <= step)
        {
            transform.position = goal;
            path.RemoveAt(0);
        }
        else
        {
            LookAt(goal);
            transform.position = transform.position + toGoal.normalized * step;
        }
        return true;
    }

    private void MoveJoystick()
    {
        if (joystickDirection == Vector3.zero)
            return;

        Vector3 next = transform.position + joystickDirection * walkSpeed * Time.deltaTime;
        Vector2Int nextTile = Dungeon_Control.Pos2Tile(next);
        // The player stays on free floor; entering a wall, a hole or an occupied tile stops it.
        if (nextTile != Dungeon_Control.Pos2Tile(transform.position) && !remote.dungeonControl.TileIsEmpty(nextTile))
            return;

        AI.state = ePlayerState.walk;
        LookAt(next);
        transform.position = new Vector3(next.x, Dungeon_Control.GetHeight(next), next.z);
    }

    private void LookAt(Vector3 target)
    {
        Vector3 direction = new Vector3(target.x - transform.position.x, 0f, target.z - transform.position.z);
        if (direction != Vector3.zero)
            transform.rotation = Quaternion.LookRotation(direction.normalized);
    }

    public void userGotoTarget(strQueuedTarget target)
    {
        userAttackEnemy = null;
        Vector2Int goal = target.pos;
        if (target.type == eQueuedTargetType.npc)
            goal = Dungeon_Control.Pos2Tile(target.npc.transform.position);
        else if (target.type == eQueuedTargetType.trigger)
            goal = Dungeon_Control.Pos2Tile(target.trigger.transform.position);

        // Held on the floor this is called every frame; the path is made again only for a new goal.
        if (queuedTarget.type == target.type && path.Count > 0 && path[path.Count - 1] == goal)
            return;

        queuedTarget = target;
        path = remote.dungeonControl.MakePath(transform.position, Dungeon_Control.Tile2Pos(goal), 0);
    }

    public void UserAttackEnemy(Enemy_Control enemy)
    {
        queuedTarget.type = eQueuedTargetType.none;
        path.Clear();
        userAttackEnemy = enemy;
        AI.nextTargetEnemy = enemy;
        AI.haveNextTargetEnemy = true;
    }

    /// <summary>
    /// Walks in the direction of pos seen from origin on the screen, turned by angle degrees
    /// about the vertical axis, until initJoystickStop.
    /// </summary>
    public void initJoystickMove(Vector2 origin, Vector2 pos, float angle)
    {
        Vector2 screenDirection = (pos - origin).normalized;
        joystickDirection = Quaternion.Euler(0f, angle, 0f) * new Vector3(screenDirection.x, 0f, screenDirection.y);
        joystickActive = true;
        queuedTarget.type = eQueuedTargetType.none;
        path.Clear();
        userAttackEnemy = null;

        // Steering interrupts an auto-attack; a manual one was waited for by Input_Control.
        if (AI.attackStarted && AI.currentAttackIsAutoAttack)
        {
            AI.attackStarted = false;
            AI.attackEnding = false;
        }
        AI.state = ePlayerState.walk;
    }

    public void initJoystickStop()
    {
        joystickActive = false;
        if (AI.state == ePlayerState.walk)
            AI.state = ePlayerState.idle;
    }

    public void RemoveUserAttack(bool all)
    {
        if (all)
            userAttackList.Clear();
        else if (userAttackList.Count > 0)
            userAttackList.RemoveAt(0);
    }

    private Vector2 getComp(Vector2[] comp, eCompType type)
    {
        return comp[(int)type];
    }

    /// <summary>
    /// The damage of one type in the list: x the summed scale, y the longest duration, z the
    /// highest infection chance.
    /// </summary>
    public Vector3 GetDamageByType(List<DamageClass> damageList, eDamageType type)
    {
        Vector3 result = Vector3.zero;
        foreach (DamageClass damage in damageList)
        {
            if (damage.type == type)
            {
                result.x += damage.scale;
                result.y = Mathf.Max(result.y, damage.duration);
                result.z = Mathf.Max(result.z, damage.infectOther);
            }
        }
        return result;
    }

    public void sortAiLowLife(List<Enemy_Control> list)
    {
        list.Sort(Enemy_Control.CompareAILife);
    }

    public void sortAiWeight(List<Enemy_Control> list)
    {
        list.Sort(Enemy_Control.CompareWeight);
    }

    public void updatePotionBar()
    {
        potionMat.SetFloat("_vOffset", 0.5f - potion.life / potion.lifeMax / 2f);
    }

    public float GetHitByEnemy(Enemy_Control enemy, List<DamageClass> damage)
    {
        return GetDamage(damage, enemy.attack.mode);
    }

    public float GetDamage(List<DamageClass> damage, eEnemyAttackMode mode)
    {
        float taken = 0f;
        foreach (DamageClass part in damage)
        {
            taken += ApplyDamage2Life(part);
        }
        if (taken > 0f)
        {
            sfxPlay(ePlayerSoundType.hit);
        }
        return taken;
    }

    /// <summary>
    /// Takes one part of a hit off life and returns what was taken; at 0 the player dies.
    /// </summary>
    private float ApplyDamage2Life(DamageClass damage)
    {
        if (AI.dead || damage.scale <= 0f)
            return 0f;

        float taken = Mathf.Min(damage.scale, life);
        life -= taken;
        if (life <= 0f)
        {
            life = 0f;
            AI.dead = true;
            AI.state = ePlayerState.idle;
            AI.attackStarted = false;
            joystickActive = false;
            path.Clear();
        }
        UpdateLifeBar();
        UpdateDeathScreen();
        return taken;
    }

    public void GetLife(float amount)
    {
        life += amount;
        if (life > lifeMax) life = lifeMax;
        UpdateLifeBar();
        UpdateDeathScreen();
    }

    public void EnemyDied(Enemy_Control enemy)
    {
        xp += enemy.xp;
        CheckReaction();
        potionRegeneration(1f);
    }

    /// <summary>
    /// Lets go of a target that has died, so the next attack picks a new one.
    /// </summary>
    private void CheckReaction()
    {
        if (AI.haveNextTargetEnemy && (AI.nextTargetEnemy == null || !AI.nextTargetEnemy.AI.isAlive))
        {
            AI.haveNextTargetEnemy = false;
            AI.nextTargetEnemy = null;
        }
        if (userAttackEnemy != null && !userAttackEnemy.AI.isAlive)
        {
            userAttackEnemy = null;
        }
    }
}
