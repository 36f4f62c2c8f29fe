/*
 * Sets up a playable level without the editor and then drives it one frame at a time. Build seeds
 * Random, creates every manager, the camera and HUD, the enemy template, the player and the input
 * handler. It fills their fields and activates them, then runs one frame. After that, Press, Drag,
 * Release, Tap and Key each set the Input state and run one frame, and Frames runs many. These
 * calls share the pointer position and the pressed flag. State reads the player, the normal
 * enemies, the open screens, the portal and the UI sound into text for the caller to print.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Does the engine's part for the game: builds the scene as Unity would load it (each object
/// created inactive, its fields filled, then activated; blank placeholders for art and sound),
/// runs the frames and plays the pointer and the keys. The tests build the same scene.
/// </summary>
public class Scene
{
    /// <summary>
    /// Every step runs frames of this length, 30 per simulated second.
    /// </summary>
    public const float FrameTime = 1f / 30f;

    public Game_Control game;
    public Dungeon_Control dungeon;
    public Spawn_Control spawn;
    public Player_Control player;
    public Input_Control input;
    public Skillbutton_Control skillButtons;
    public Camera camera;

    /// <summary>
    /// Copied from Build so SetPointer knows whether to send a touch as well as the mouse.
    /// </summary>
    private bool touch;
    /// <summary>
    /// Lets Release do nothing, and run no frame, when no press came first.
    /// </summary>
    private bool pointerDown;
    /// <summary>
    /// The last pointer position; Drag adds its offset to this, so two "drag 10 0" commands move 20
    /// pixels in all.
    /// </summary>
    private Vector2 pointer;

    public static Scene Build(bool touch = false, bool hell = false, bool arena = false, int seed = 1)
    {
        Engine.Reset();
        // With the same seed and the same commands, UnityEngine.Random gives the same draws, so a
        // script replays identically.
        Random.InitState(seed);
        // Set before any object exists, so every component sees the chosen input mode from its
        // first frame.
        Input.touchSupported = touch;
        Scene scene = new Scene();
        scene.touch = touch;

        // The managers come first, so Game_Control starts the level before anything updates.
        GameObject goGame = Inactive("Game");
        scene.game = goGame.AddComponent<Game_Control>();
        scene.game.dungeon.type = hell ? eLevelType.hell : eLevelType.normal;
        scene.game.gameSettings.arcadeMode = arena ? eArcadeMode.arena : eArcadeMode.normal;
        scene.game.gameSettings.showTargetVisualisation = true;
        // One stats entry.
        scene.game.stats = new Game_Control.strStats[1];
        // The whole viewport in normalised coordinates, 0 to 1 on each axis.
        scene.game.rectOnScreen = new Rect(0f, 0f, 1f, 1f);
        // The viewport widened by 0.1 on every side, from -0.1 to 1.1, so the targetable area
        // reaches a little beyond the screen edge.
        scene.game.rectTargetable = new Rect(-0.1f, -0.1f, 1.2f, 1.2f);
        // The array sizes come from the enums, so they follow any change to them; auraType gets
        // one material fewer than eAuraType has names.
        scene.game.auraType = Materials(System.Enum.GetNames(typeof(eAuraType)).Length - 1, "aura");
        scene.game.debugMat = Materials(System.Enum.GetNames(typeof(eEnemyList)).Length, "debug");
        scene.game.uiSound = Clips(System.Enum.GetNames(typeof(eUIsoundType)));
        scene.game.particleFX = Prefabs(System.Enum.GetNames(typeof(eParticleFX)));

        // A perspective camera looking straight down on the level, with the HUD as its child.
        GameObject goCam = Inactive("GameCam");
        scene.camera = goCam.AddComponent<Camera>();
        goCam.transform.position = new Vector3(11.5f, 16f, 6.5f);
        // A 90 degree turn about X points the camera's forward axis down the world's -Y, so screen
        // x runs along world x and screen y along world z.
        goCam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        // The HUD is a child of the camera, so the buttons stay at fixed places on screen.
        GameObject hud = Child("HUD", goCam);
        GameObject joystick = Button("JoystickCol", hud, -0.9f, -0.4f, 0.2f);
        GameObject skillTree = Button("SkillButton", hud, -0.9f, 0.5f, 0.1f);
        GameObject stats = Button("StatsButton", hud, -0.75f, 0.5f, 0.1f);
        Button("LootButton", hud, -0.6f, 0.5f, 0.1f);
        GameObject portal = Button("PortalButton", hud, 0.75f, 0.5f, 0.1f);
        // Unlike the other buttons, the portal button gets a Renderer, and it is handed to
        // Input_Control below as goButtonPortal.
        portal.AddComponent<Renderer>();
        Button("MenuButton", hud, 0.9f, 0.5f, 0.1f);
        Button("FlaskControl", hud, -0.4f, -0.45f, 0.1f);
        for (int i = 0; i < 5; i++)
        {
            // The names come out as SkillButton00 to SkillButton04, and the x positions as 0.3,
            // 0.45, 0.6, 0.75 and 0.9.
            Button("SkillButton0" + i, hud, 0.3f + 0.15f * i, -0.45f, 0.12f);
        }
        scene.game.gameCam = goCam;
        scene.game.HUD = hud;
        scene.game.goSkillButton = Child("SkillPointsHint", skillTree);
        scene.game.goStatsButton = Child("StatPointsHint", stats);
        GameObject lifeBar = Child("LifeBar", hud);
        GameObject lowLife = Child("LowLifeOverlay", hud);
        GameObject potionBar = Child("PotionBar", hud);

        GameObject goDungeon = Inactive("Dungeon");
        scene.dungeon = goDungeon.AddComponent<Dungeon_Control>();
        scene.dungeon.layoutFile = "level1.txt";

        GameObject goSpawn = Inactive("Spawn");
        scene.spawn = goSpawn.AddComponent<Spawn_Control>();
        scene.spawn.enemyPrefab = EnemyPrefab();
        scene.spawn.monsterLevel = 1;
        // Five monster kinds with one attack mode each; the attack range runs from 1.5 for melee
        // to 8 for ranged.
        scene.spawn.monsters = new MonsterClass[] { Monster("Skeleton", eEnemyAttackMode.melee, 1.5f), Monster("Archer", eEnemyAttackMode.ranged, 8f), Monster("Shaman", eEnemyAttackMode.grenade, 6f), Monster("Spitter", eEnemyAttackMode.spray, 3f), Monster("Boar", eEnemyAttackMode.rammer, 5f) };
        // Only the third kind, index 2, gets grenade, poison and resurrect settings; the others
        // keep the defaults from Monster.
        scene.spawn.monsters[2].grenadeType = eGrenadeType.spit;
        scene.spawn.monsters[2].damPoison = 1f;
        scene.spawn.monsters[2].durPoison = 3f;
        scene.spawn.monsters[2].grenadeEffectRadiusMin = 1;
        scene.spawn.monsters[2].grenadeEffectRadiusMax = 3;
        scene.spawn.monsters[2].skill.type = eEnemySkillType.resurrect;
        scene.spawn.monsters[2].skill.resurrectChance = 1f;
        scene.spawn.monsters[2].skill.resurrectInterval = 5f;
        scene.spawn.qualityScale = new EnemyQualityClass[] { Quality(1f, Color.white), Quality(2f, Color.blue), Quality(3f, Color.yellow), Quality(4f, Color.red) };
        // A champion or a rare in about every second monster; no uniques.
        scene.spawn.qualityChance = new float[] { 0f, 0.3f, 0.2f, 0f };
        scene.spawn.auraValue = new float[] { 0f, 5f, 0.3f, 0.5f, 0.5f, 1.5f, 1.5f, 1.5f, 100f, 2f };
        scene.spawn.auraRange = 6f;
        scene.spawn.buffFX = Prefabs(System.Enum.GetNames(typeof(eEnemyBuffFX)), true);
        scene.spawn.buffSFX = Clips(System.Enum.GetNames(typeof(eEnemyBuffFX)));
        // Prefabs returns an array, so the single frozen-death template is taken from index 0.
        scene.spawn.frozenDeadFX = Prefabs(new string[] { "FrozenDead" })[0];
        scene.spawn.frozenDeadSFX = Clips(new string[] { "shatter" });

        GameObject goMissile = Inactive("Missiles");
        goMissile.AddComponent<missileControl>().speed = 12f;
        GameObject goGrenade = Inactive("Grenades");
        goGrenade.AddComponent<Grenade_Control>().flightTime = 1f;
        GameObject goLoot = Inactive("Loot");
        goLoot.AddComponent<floorLoot>();
        GameObject goScreens = Inactive("Screens");
        GUI_Inventory inventory = goScreens.AddComponent<GUI_Inventory>();
        // Three weapon durability values and one armour value, all at 100.
        inventory.weaponDurability = new float[] { 100f, 100f, 100f };
        inventory.armourDurability = 100f;
        goScreens.AddComponent<trade_control>();
        goScreens.AddComponent<GUI_Skilltree>();
        goScreens.AddComponent<GUI_shop>();
        goScreens.AddComponent<Target_Control>();
        scene.skillButtons = goScreens.AddComponent<Skillbutton_Control>();
        scene.skillButtons.skill = Skills();

        GameObject goPlayer = Inactive("Player");
        scene.player = goPlayer.AddComponent<Player_Control>();
        Player_Control p = scene.player;
        p.lvl = 1;
        p.lifeMax = 100f;
        p.lifeReg = 1f;
        p.lifeRegInterval = 1f;
        p.walkSpeed = 4f;
        p.cooldownPortal = 10f;
        p.potion.lifeMax = 50f;
        p.potion.lifeReg = 2f;
        p.potion.pullSize = 5f;
        p.potion.autoRefill = 0.5f;
        p.potionRefillPerHit = 0.5f;
        p.AI.meleeRange = 1.8f;
        p.AI.autoHealPercent = 0.3f;
        p.AI.hasShield = true;
        // Three attack slots; slot 1 has the highest rating and damage (6 to 10), and is the only
        // one with knock-back and stun.
        p.attack = new Player_Control.AttackComponent[3];
        p.attack[0] = Attack(40f, 0.6f, 1f, 3f);
        p.attack[1] = Attack(80f, 0.5f, 6f, 10f);
        p.attack[1].knockBack = 5f;
        p.attack[1].stunChance = 5f;
        p.attack[2] = Attack(70f, 0.7f, 4f, 8f);
        p.cast.attackRating = 80f;
        p.cast.force = 10f;
        // Sized from the enums, with all values zero.
        p.component = new Vector2[System.Enum.GetNames(typeof(eCompType)).Length];
        p.pierceEnemyRes = new float[System.Enum.GetNames(typeof(eDamageType)).Length];
        p.attEquip = new Player_Control.EquipComponent[3];
        p.attEquip[1].weapon = true;
        p.attEquip[1].weaponType = eWeaponType.sword;
        p.defense.rating = 40;
        p.defense.blockChance = 20f;
        p.defense.blockDelay = 1f;
        p.init.maxTarDefDecrease = 50f;
        p.init.maxTarAttDecrease = 50f;
        p.init.bleedingStrength = 20f;
        p.init.infectionRange = 3f;
        p.targetWeightDirection = new float[] { 0f, 5f, 10f };
        p.targetWeightDistance = new float[] { 1f, 2f, 3f };
        string[] sounds = System.Enum.GetNames(typeof(ePlayerSoundType));
        p.soundClip = new Player_Control.SoundClip[sounds.Length];
        for (int i = 0; i < sounds.Length; i++)
        {
            // Sounds that come before ePlayerSoundType.hit in the enum play on the weapon speaker;
            // hit and every sound after it play on the voice speaker.
            p.soundClip[i].speakerType = i < (int)ePlayerSoundType.hit ? ePlayerSpeakerType.weapon : ePlayerSpeakerType.voice;
            p.soundClip[i].clip = Clips(new string[] { sounds[i] });
        }
        // The life and potion bar materials come from Renderers added to the HUD children made
        // above.
        p.lifeMat = lifeBar.AddComponent<Renderer>().material;
        p.potionMat = potionBar.AddComponent<Renderer>().material;
        p.lifebarColor = Color.red;
        p.deathScreen = lowLife.AddComponent<Renderer>();

        GameObject goInput = Inactive("Input");
        scene.input = goInput.AddComponent<Input_Control>();
        scene.input.texPortalActive = new Texture2D(64, 64) { name = "portalActive" };
        scene.input.texPortalReload = new Texture2D(64, 64) { name = "portalReload" };
        scene.input.texPortalLoad = new Texture2D(64, 64) { name = "portalLoad" };
        scene.input.joystickCol = joystick;
        scene.input.joystickButton = Child("JoystickButton", joystick);
        scene.input.joystickSensitivity = 5;
        scene.input.goButtonPortal = portal;

        // Activation runs in this array order, Game first and Input last.
        foreach (GameObject go in new GameObject[] { goGame, goCam, goDungeon, goSpawn, goMissile, goGrenade, goLoot, goScreens, goPlayer, goInput })
        {
            go.SetActive(true);
        }
        // The first frame starts the level.
        Engine.RunFrame(FrameTime);
        return scene;
    }

    /// <summary>
    /// Prefabs and the enemy template are built with this too and never activated, so they stay
    /// inactive templates.
    /// </summary>
    private static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    private static GameObject Child(string name, GameObject parent)
    {
        // The local position and rotation are reset so a child starts at its parent's origin,
        // lined up with it.
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        return go;
    }

    // A HUD button: a box collider on layer 10, one unit in front of the camera.
    private static GameObject Button(string name, GameObject hud, float x, float y, float size)
    {
        GameObject go = Child(name, hud);
        // The box is flat (0.01 deep) and sits one unit in front of the camera at HUD-local x and
        // y.
        go.layer = 10;
        go.transform.localPosition = new Vector3(x, y, 1f);
        go.AddComponent<BoxCollider>().size = new Vector3(size, size, 0.01f);
        return go;
    }

    /// <summary>
    /// The materials are named with the index after the prefix, as in aura0, aura1 and so on.
    /// </summary>
    private static Material[] Materials(int count, string name)
    {
        Material[] materials = new Material[count];
        for (int i = 0; i < count; i++)
        {
            materials[i] = new Material(Shader.Find("Standard")) { name = name + i };
        }
        return materials;
    }

    private static AudioClip[] Clips(string[] names)
    {
        AudioClip[] clips = new AudioClip[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            // Each clip holds 22050 mono samples at 44100 Hz, which is half a second of silence.
            clips[i] = AudioClip.Create(names[i], 22050, 1, 44100, false);
        }
        return clips;
    }

    /// <summary>
    /// With particles set, each template also gets a ParticleSystem.
    /// </summary>
    private static GameObject[] Prefabs(string[] names, bool particles = false)
    {
        GameObject[] prefabs = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            prefabs[i] = Inactive(names[i]);
            if (particles)
                prefabs[i].AddComponent<ParticleSystem>();
        }
        return prefabs;
    }

    // The enemy prefab: blank parts tagged as Enemy_Control.Initialize looks for them, and a
    // capsule collider on layer 11.
    private static Enemy_Control EnemyPrefab()
    {
        // Layer 11 is one of the layers ScreenOf's ray can hit, so "tap X Z" on an enemy tile
        // lands on the enemy.
        GameObject go = Inactive("Enemy");
        go.layer = 11;
        // The capsule's center is raised one unit, so the capsule stands on the floor instead of
        // being half under it.
        go.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
        go.AddComponent<Animator>();
        foreach (string tag in new string[] { "visuals", "rig", "outline", "fxChilled", "fxFreeze", "fxSphere", "debugSphere", "pivotBuffFX", "auraPlane", "specialEffectDeath", "mesh" })
        {
            GameObject part = Child(tag, go);
            // Each child's tag is the same as its name.
            part.tag = tag;
            part.AddComponent<Renderer>();
            if (tag == "auraPlane")
            {
                textureSheet_anim anim = part.AddComponent<textureSheet_anim>();
                // 16 frames at 16 frames per second make a one-second loop.
                anim.frames = 16;
                anim.fps = 16f;
            }
            else if (tag == "specialEffectDeath")
            {
                part.AddComponent<ParticleSystem>();
                part.AddComponent<SpecialEffect>();
            }
            else if (tag == "mesh")
            {
                Material outline = new Material(Shader.Find("shader/outline")) { name = "outline" };
                // The mesh gets two materials, the base one first and the outline second.
                part.GetComponent<Renderer>().materials = new Material[] { new Material(Shader.Find("shader/enemy_dif")), outline };
            }
        }
        Enemy_Control enemy = go.AddComponent<Enemy_Control>();
        // These template values apply to every spawned enemy before the MonsterClass values are
        // used.
        enemy.lifeMax = 30f;
        enemy.xp = 10;
        enemy.init.damMin = 2f;
        enemy.init.damMax = 4f;
        enemy.init.attackRating = 50;
        enemy.init.defense = 20;
        enemy.helpDistance = 5f;
        return enemy;
    }

    private static MonsterClass Monster(string name, eEnemyAttackMode mode, float range)
    {
        MonsterClass mon = new MonsterClass();
        mon.NameID = name;
        mon.experience = 1f;
        mon.lifeMin = 1f;
        mon.lifeMax = 1f;
        mon.rushSpeed = 2.5f;
        mon.AStarDepth = 200;
        mon.attackMode = mode;
        mon.missileFX = eMissFX.arrow;
        mon.damMin = 1f;
        mon.damMax = 1f;
        mon.CtC = 0.05f;
        mon.attRating = 1f;
        mon.attRange = range;
        mon.attSpeed = 1f;
        mon.attFrequency = 1f;
        mon.defenseRating = 1f;
        mon.toBlock = 0.1f;
        string[] sounds = System.Enum.GetNames(typeof(eEnemySoundType));
        mon.soundClip = new MonsterClass.SoundClip[sounds.Length];
        for (int i = 0; i < sounds.Length; i++)
        {
            mon.soundClip[i] = new MonsterClass.SoundClip();
            // Each clip is named after the monster, an underscore and the sound's name.
            mon.soundClip[i].clip = Clips(new string[] { name + "_" + sounds[i] });
        }
        // One resistance for each damage type, with one strength for each difficulty, all zero.
        mon.resist = new MonsterClass.Resistance[System.Enum.GetNames(typeof(eDamageType)).Length];
        for (int i = 0; i < mon.resist.Length; i++)
        {
            mon.resist[i] = new MonsterClass.Resistance();
            mon.resist[i].strength = new float[System.Enum.GetNames(typeof(eDifficulty)).Length];
        }
        mon.state = new MonsterClass.StateInfo[System.Enum.GetNames(typeof(eEnemyState)).Length];
        // Every state starts with duration 1 and delay 2; the lines after the loop change only the
        // states that need other values.
        for (int i = 0; i < mon.state.Length; i++)
        {
            mon.state[i] = new MonsterClass.StateInfo();
            mon.state[i].duration = 1f;
            mon.state[i].delay = 2f;
        }
        mon.state[(int)eEnemyState.rushDelay].duration = 0.5f;
        mon.state[(int)eEnemyState.rushDelay].delay = 0f;
        mon.state[(int)eEnemyState.rush].delay = 0f;
        mon.state[(int)eEnemyState.hit].chance = 0.3f;
        mon.state[(int)eEnemyState.hit].duration = 0.4f;
        mon.state[(int)eEnemyState.stunned].chance = 1f;
        mon.state[(int)eEnemyState.knockBack].chance = 1f;
        mon.state[(int)eEnemyState.knockBack].duration = 0.5f;
        mon.state[(int)eEnemyState.frozen].chance = 1f;
        mon.state[(int)eEnemyState.frozen].duration = 2f;
        mon.state[(int)eEnemyState.chilled].chance = 1f;
        mon.state[(int)eEnemyState.skill].delay = 0f;
        mon.AI.visibleRange = 10f;
        mon.AI.spotRange = 8f;
        mon.AI.chanceToSpot = 0.5f;
        mon.AI.agroRange = 5f;
        mon.AI.agroDuration = 5f;
        mon.AI.spotInterval = 1f;
        mon.AI.rushRange = 15f;
        mon.AI.alertRange = 5f;
        mon.AI.alertChance = 0.5f;
        return mon;
    }

    private static EnemyQualityClass Quality(float scale, Color color)
    {
        EnemyQualityClass quality = new EnemyQualityClass();
        quality.outlineColor = color;
        quality.fxShader = Shader.Find("shader/enemy_fx");
        quality.fxColor = color;
        quality.fxStrength = 1f;
        quality.experience = scale;
        quality.life = scale;
        // Life and experience grow with the scale, but damage only half as fast: scales 1, 2, 3
        // and 4 give damage 1, 1.5, 2 and 2.5.
        quality.damage = 0.5f + scale / 2f;
        return quality;
    }

    private static Player_Control.AttackComponent Attack(float rating, float speed, float damMin, float damMax)
    {
        Player_Control.AttackComponent attack = new Player_Control.AttackComponent();
        attack.rating = rating;
        attack.speed = speed;
        attack.damMin = damMin;
        attack.damMax = damMax;
        // Every attack gets the same crit chance of 10 and crit damage of 100.
        attack.critChance = 10f;
        attack.critDamage = 100f;
        return attack;
    }

    private static UserAttack[] Skills()
    {
        // Five skills: three casts (fire, ice and poison) and two melee skills.
        UserAttack fireball = new UserAttack { isCast = true, attackMode = eAttackMode.ranged, addFireDam = 15f };
        UserAttack bash = new UserAttack { attackMode = eAttackMode.melee, damageModifierPhysic = 1.5f, stunChance = 30f };
        UserAttack iceBolt = new UserAttack { isCast = true, attackMode = eAttackMode.ranged, activeSkill = ePlayerSkillType.iceBolt, addIceDam = 8f, damageIceDuration = 3f, range = 4f, posType = eAttackEffectPosType.fullScreen };
        UserAttack whirlwind = new UserAttack { attackMode = eAttackMode.melee, range = 3f, posType = eAttackEffectPosType.onPlayerPos, secondDamageMod = 0.5f };
        UserAttack poison = new UserAttack { isCast = true, attackMode = eAttackMode.ranged, addPoisonDam = 20f, addPoisonDamDuration = 4f };
        return new UserAttack[] { fireball, bash, iceBolt, whirlwind, poison };
    }

    // Playing: frames, the pointer (the mouse, or finger 0 on a touch screen) and keys.

    public void Frames(float seconds)
    {
        for (float t = 0f; t < seconds; t += FrameTime)
        {
            Engine.RunFrame(FrameTime);
        }
    }

    /// <summary>
    /// The screen point over a world point: whatever stands on that spot (an enemy, an NPC, a
    /// trigger, a portal), else the floor.
    /// </summary>
    public Vector2 ScreenOf(float x, float z)
    {
        RaycastHit hit;
        Vector3 point = new Vector3(x, 0f, z);
        // The mask takes floor 8, enemies 11, NPCs 13, triggers 15 and portals 17 to match the
        // layer constants in Dungeon_Control and the enemy template; walls on layer 9 are not in
        // it, so over a wall the point stays at ground height 0.
        int layerMask = (1 << 8) | (1 << 11) | (1 << 13) | (1 << 15) | (1 << 17);
        // The ray starts at y 20 and goes down 40 units, so its first hit is the top of whatever
        // stands there. For an NPC box with center y 1 and height 2 that is y 2, over the NPC's
        // head.
        if (Physics.Raycast(new Vector3(x, 20f, z), Vector3.down, out hit, 40f, layerMask))
            point = hit.point;
        // The projected depth is dropped when the Vector3 becomes a Vector2.
        return camera.WorldToScreenPoint(point);
    }

    /// <summary>
    /// The screen point over a named object: the centre of its collider, or its position.
    /// </summary>
    public Vector2 ScreenOf(string name)
    {
        // GameObject.Find only returns active objects, and the ArgumentException thrown below
        // reaches Program as "bad command".
        GameObject go = GameObject.Find(name);
        if (go == null)
            throw new System.ArgumentException("no object named " + name);
        Vector3 point = go.transform.position;
        BoxCollider box = go.GetComponent<BoxCollider>();
        if (box != null)
            point = go.transform.TransformPoint(box.center);
        return camera.WorldToScreenPoint(point);
    }

    public void Press(Vector2 screen)
    {
        pointer = screen;
        pointerDown = true;
        SetPointer(TouchPhase.Began, true);
        // A press is a frame of its own, with the pointer down and phase Began.
        Engine.RunFrame(FrameTime);
    }

    public void Drag(float dx, float dy)
    {
        // The offset is in screen pixels and adds to the last pointer position.
        pointer = pointer + new Vector2(dx, dy);
        SetPointer(TouchPhase.Moved, true);
        Engine.RunFrame(FrameTime);
    }

    public void Release()
    {
        if (!pointerDown)
            return;
        pointerDown = false;
        SetPointer(TouchPhase.Ended, false);
        Engine.RunFrame(FrameTime);
    }

    /// <summary>
    /// A tap takes two frames, a press frame and then a release frame, at the same point.
    /// </summary>
    public void Tap(Vector2 screen)
    {
        Press(screen);
        Release();
    }

    public void Key(KeyCode key)
    {
        // The key is applied in one frame of its own.
        Input.PressKey(key);
        Engine.RunFrame(FrameTime);
    }

    private void SetPointer(TouchPhase phase, bool down)
    {
        // The mouse is always updated; a touch for finger 0 is added only in touch mode, so code
        // that reads either input sees the same pointer.
        Input.mousePosition = pointer;
        Input.SetMouseButton(down);
        if (touch)
            Input.SetTouches(new Touch { fingerId = 0, position = pointer, phase = phase });
    }

    /// <summary>
    /// A short state: time, the player, each enemy, the open screens, the portal and the UI sound.
    /// </summary>
    public string State()
    {
        StringBuilder sb = new StringBuilder();
        // A target is named only while haveNextTargetEnemy is set, whatever nextTargetEnemy still
        // holds.
        Enemy_Control target = player.AI.haveNextTargetEnemy ? player.AI.nextTargetEnemy : null;
        sb.AppendLine("t=" + Time.time.ToString("0.00") + " player " + Dungeon_Control.Pos2Tile(player.transform.position) + " life " + player.life.ToString("0.#") + "/" + player.lifeMax + " potion " + player.potion.life.ToString("0.#") + "/" + player.potion.lifeMax + " " + player.AI.state + (player.AI.dead ? " dead" : "") + " target " + (target != null ? target.nameID : "-") + " xp " + player.xp);
        // Only the enemies in the normal list are printed, each with its tile, its life to one
        // decimal and whether its AI is active.
        foreach (Enemy_Control enemy in spawn.enemies[(int)eEnemyList.normal])
        {
            sb.AppendLine("  enemy " + enemy.nameID + (enemy.quality != eEnemyQualityType.normal ? " " + enemy.quality : "") + Aura(enemy) + " " + Dungeon_Control.Pos2Tile(enemy.transform.position) + " life " + enemy.life.ToString("0.#") + "/" + enemy.lifeMax.ToString("0.#") + " " + enemy.AI.state + (enemy.AI.isActive ? " awake" : " asleep"));
        }
        List<string> screens = new List<string>();
        for (int i = 0; i < game.guiInfo.Length; i++)
        {
            // The index of each open screen in guiInfo is printed as its eGuiMode name; the trade
            // screen is checked on its own below.
            if (game.guiInfo[i].on)
                screens.Add(((eGuiMode)i).ToString());
        }
        if (Object.FindObjectOfType<trade_control>().guiActive)
            screens.Add("trade");
        AudioSource ui = game.GetComponent<AudioSource>();
        // The UI sound's clip name is shown only while the AudioSource is playing.
        sb.Append("  screens " + string.Join(",", screens) + "; portal " + (input.TeleportReady ? "ready" : "cooling") + "; ui sound " + (ui.isPlaying ? ui.clip.name : "-"));
        return sb.ToString();
    }

    // The aura an enemy carries, or "in aura" while a pulse's aura plane or sphere shows on it.
    private static string Aura(Enemy_Control enemy)
    {
        // The enemy's own aura comes first; only an enemy with none is checked for a visible aura
        // effect.
        if (enemy.auraType != eAuraType.none)
            return " " + enemy.auraType + " aura";
        // Only direct children are checked, which is where EnemyPrefab puts the tagged parts.
        for (int i = 0; i < enemy.transform.childCount; i++)
        {
            GameObject part = enemy.transform.GetChild(i).gameObject;
            if ((part.tag == "auraPlane" || part.tag == "fxSphere") && part.activeSelf)
                return " in aura";
        }
        return "";
    }
}
