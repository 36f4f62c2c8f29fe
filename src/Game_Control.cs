using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's manager and the program's start: builds the dungeon, spawns its monsters, readies
/// the player and the input, and keeps the level's settings, screens, stats and UI sounds.
/// </summary>
public class Game_Control : MonoBehaviour
{
    public GameObject gameCam;
    public GameObject HUD;
    public GameObject goSkillButton;
    public GameObject goStatsButton;

    public strLevelLoading LevelLoadingEvent;
    public struct strLevelLoading
    {
        public bool dungeonIsReadyToPlay;
    }

    public strMessage message;
    public struct strMessage
    {
        public bool requestActive;
        public bool arenaRequestActive;
    }

    public bool isTouchScreen;
    public bool hintsLockScreenTouch;

    // Indexed by eGuiMode; guiInfo[0] is the HUD.
    public strGuiInfo[] guiInfo;
    public struct strGuiInfo
    {
        public bool on;
    }
    private int guiOpenFrame;

    public strDungeon dungeon;
    [System.Serializable]
    public struct strDungeon
    {
        public eLevelType type;
    }

    public strArcade arcade;
    [System.Serializable]
    public struct strArcade
    {
        public bool sgOpen;
        public int stageIndex;
        public float damTotalMelee;
        public float damTotalRanged;
        public eDifficulty difficulty;
    }

    public strGameSettings gameSettings;
    [System.Serializable]
    public struct strGameSettings
    {
        public eArcadeMode arcadeMode;
        public bool showTargetVisualisation;
    }

    // One entry a stage.
    public strStats[] stats;
    [System.Serializable]
    public struct strStats
    {
        public int attackMelee;
        public int attackRanged;
        public float damageOutMelee;
        public float damageOutRanged;
    }

    public bool allEnemiesSleep;
    public bool sleepCheat;
    public bool showEnemyList;
    // Viewport rects: enemies inside rectTargetable can be targeted, inside rectOnScreen are seen.
    public Rect rectOnScreen;
    public Rect rectTargetable;
    // Indexed by eAuraType - 1 and by eEnemyList.
    public Material[] auraType;
    public Material[] debugMat;
    public List<Vector3> arenaMultiplierPos = new List<Vector3>();
    public float skillBoost;

    // Indexed by eUIsoundType and eParticleFX.
    public AudioClip[] uiSound;
    public GameObject[] particleFX;
    private AudioSource[] uiSpeaker;

    void Awake()
    {
        isTouchScreen = Input.touchSupported;
        guiInfo = new strGuiInfo[System.Enum.GetNames(typeof(eGuiMode)).Length];
        guiInfo[(int)eGuiMode.hud].on = true;
        uiSpeaker = new AudioSource[System.Enum.GetNames(typeof(eUIspeakerType)).Length];
        for (int i = 0; i < uiSpeaker.Length; i++)
        {
            uiSpeaker[i] = gameObject.AddComponent<AudioSource>();
        }
    }

    void Start()
    {
        Dungeon_Control dungeonControl = InstanceFinder.Find<Dungeon_Control>();
        Player_Control playerControl = InstanceFinder.Find<Player_Control>();
        dungeonControl.BuildLevel();
        playerControl.transform.position = Dungeon_Control.Tile2Pos(dungeonControl.playerStart, true);
        InstanceFinder.Find<Spawn_Control>().SpawnLevel();
        playerControl.Initialize();
        InstanceFinder.Find<Input_Control>().Initialize();
        LevelLoadingEvent.dungeonIsReadyToPlay = true;
    }

    void Update()
    {
        // The positions are gathered anew each frame by the enemies that carry a multiplier.
        arenaMultiplierPos.Clear();

        // The screens' own buttons are not here: a tap on an open screen closes it. The press that
        // opened it does not count, and Input_Control swallows the release of the closing tap.
        if (!guiInfo[(int)eGuiMode.hud].on && Time.frameCount > guiOpenFrame && Input.GetMouseButtonDown(0))
        {
            for (int i = 1; i < guiInfo.Length; i++)
            {
                guiInfo[i].on = false;
            }
            guiInfo[(int)eGuiMode.hud].on = true;
            InstanceFinder.Find<trade_control>().guiActive = false;
            InstanceFinder.Find<Input_Control>().waitMouseUp = true;
        }
    }

    /// <summary>
    /// Opens or closes a screen; the HUD takes taps only while no other screen is open.
    /// </summary>
    public void setGUI(eGuiMode mode, bool on)
    {
        guiInfo[(int)mode].on = on;
        if (mode != eGuiMode.hud)
        {
            bool screenOpen = false;
            for (int i = 1; i < guiInfo.Length; i++)
            {
                screenOpen |= guiInfo[i].on;
            }
            guiInfo[(int)eGuiMode.hud].on = !screenOpen;
        }
        if (!guiInfo[(int)eGuiMode.hud].on)
        {
            guiOpenFrame = Time.frameCount;
        }
    }

    public void SfxPlay(eUIsoundType type, eUIspeakerType speaker = eUIspeakerType.ambient, AudioClip clip = null)
    {
        uiSpeaker[(int)speaker].clip = clip != null ? clip : uiSound[(int)type];
        uiSpeaker[(int)speaker].Play();
    }

    /// <summary>
    /// Shows a damage number, a miss or a block at the position.
    /// </summary>
    public void InitDamageMessage(Vector3 pos, DamageClass damage, bool crit, bool miss = false, bool block = false)
    {
        Vector2Int tile = Dungeon_Control.Pos2Tile(pos);
        if (miss)
            Debug.Log("miss at " + tile);
        else if (block)
            Debug.Log("block at " + tile);
        else
            Debug.Log(damage.type + " " + damage.scale.ToString("0.#") + (crit ? " crit" : "") + " at " + tile);
    }

    public void StartParticleFX(Vector3 pos, eParticleFX type)
    {
        Destroy(Instantiate(particleFX[(int)type], pos, Quaternion.identity), 1f);
    }

    /// <summary>
    /// Kills and charge attacks fill the skill boost, tougher enemies more.
    /// </summary>
    public void PushSkillBoost(eEnemyQualityType quality)
    {
        skillBoost += (int)quality + 1;
    }

    public void SetupAudioSource(AudioSource source, eAudioMixerType mixer, bool on)
    {
        source.enabled = on;
    }

    public void AddArenaMultiplierPos(Vector3 pos)
    {
        arenaMultiplierPos.Add(pos);
    }
}
