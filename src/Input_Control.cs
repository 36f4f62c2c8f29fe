/*
 * Turns mouse, touch and keyboard input into player, HUD and portal actions each frame, but only
 * once the dungeon is ready to play. Initialize must run before Update, because it looks up the
 * collaborating controllers through InstanceFinder and Update uses them. Each frame, Update runs
 * the portal cooldown display first. It then finishes any pending waitMouseUp and continues
 * presses that are still held (floor, joystick and skill buttons), each tracked by its finger ID.
 * Last, it raycasts a newly begun press and chooses an action by the layer that was hit and, on
 * the GUI layer, by the object's name.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class Input_Control : MonoBehaviour {

    /// <summary>
    /// Textures set on the portal button material: texPortalActive when a portal can be placed, and
    /// texPortalLoad right after one is placed.
    /// </summary>
    public Texture2D texPortalActive;
    public Texture2D texPortalReload;
    public Texture2D texPortalLoad;

    private GUI_Inventory inventoryControl;
    public Player_Control playerControl;
    private trade_control tradeControl;
    private Game_Control gameControl;
    private Dungeon_Control dungeonControl;
    private Camera gameCam;

    public GameObject joystickCol;
    public GameObject joystickButton;

    private Vector2 mousePosGUI;
    private Vector3 mousePosWorld;

    private Skillbutton_Control skillButtonControl;
    private GUI_Skilltree skillTreeControl;
    private GUI_shop shopControl;

    /// <summary>
    /// True while a press that began on the floor or on the joystick collider is held. Update
    /// clears both when the press is released, when the player is dead or when a message request is
    /// active.
    /// </summary>
    public bool floorColPressed;
    public bool joystickColPressed;
    /// <summary>
    /// One flag for each skill slot 0–4, set by pressing SkillButton00..04. While a flag is set,
    /// Update calls InitSkillStart for that slot every frame.
    /// </summary>
    public bool[] skillButtonPressed;

    /// <summary>
    /// Last screen position sent to initJoystickMove. A new position is only sent once it is more
    /// than joystickSensitivity pixels away from this one, or when backFromAttack forces it.
    /// </summary>
    private Vector2 oldJoystickPos;
    private Vector2 joystickPos;
    /// <summary>
    /// Screen-space position of the joystick collider, computed once in Initialize and passed to
    /// every initJoystickMove call.
    /// </summary>
    private Vector2 joystickOrigin;
    /// <summary>
    /// While waitForBackFromAttack is true, joystick drags are ignored; this happens when the
    /// joystick press began during a non-auto attack. A true backFromAttack ends the wait and
    /// forces the next position to be sent. This class only ever clears backFromAttack.
    /// </summary>
    public bool backFromAttack;
    public bool waitForBackFromAttack;

    /// <summary>
    /// Finger IDs that tie each held press to its touch from frame to frame. With mouse input they
    /// stay 0.
    /// </summary>
    private int fingerIDjoystick;
    private int fingerIDfloorCol;
    private int[] fingerIDskillButton;
    public int joystickSensitivity;
    public float joystickAngle;

    private Ray ray;
    private RaycastHit hit;

    /// <summary>
    /// Both masks are built in Initialize. layerMask covers every layer that Update's switch
    /// handles; layerMaskFloor covers the floor layer only.
    /// </summary>
    private int layerMask;
    private int layerMaskFloor;

    /// <summary>
    /// While true, Update ignores everything else until the current button or touch press ends.
    /// </summary>
    public bool waitMouseUp;

    /// <summary>
    /// Time.time when the last portal was placed. TeleportReady stays false until
    /// playerControl.cooldownPortal seconds have passed since then.
    /// </summary>
    public float TeleportLastTime;
    public bool TeleportReady;
    public GameObject goButtonPortal;
    private Material matControlPortal;

    /// <summary>
    /// The order matters: each frame only the first key in this array that went down is executed.
    /// </summary>
    private KeyCode[] scanKey;

    void Awake() {
        scanKey = new KeyCode[] { KeyCode.Space, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.KeypadEnter, KeyCode.Escape };
        // Reading .material gives this renderer its own material instance, so changing its texture
        // and _vOffset affects only the portal button.
        matControlPortal = goButtonPortal.GetComponent<Renderer>().material;
        TeleportReady = true;
        matControlPortal.mainTexture = texPortalActive;
        // _vOffset is 0 when the portal is ready and 0.5 right after one is placed. Update moves
        // it between the two during the cooldown.
        matControlPortal.SetFloat("_vOffset", 0.0f);
    }

    /// <summary>
    /// Must be called before the first Update. InstanceFinder caches each lookup, so later calls
    /// mostly reuse the same objects.
    /// </summary>
    public void Initialize () {
        gameControl = InstanceFinder.Find<Game_Control>();
        gameCam = gameControl.gameCam.GetComponent<Camera>();
        /* at preload, a hack to get the correct joystickOrigin -> 
        *  HUD is moved out of boundaries, joystickOrigin is calculated and 
        *  HUD is moved back */
        if (gameControl.HUD.transform.localPosition != Vector3.zero) {
            gameControl.HUD.transform.localPosition = Vector3.zero;
            joystickOrigin = gameCam.WorldToScreenPoint(joystickCol.transform.position);
            gameControl.HUD.transform.localPosition = new Vector3(0, 10, 0);
        }
        else {
            joystickOrigin = gameCam.WorldToScreenPoint(joystickCol.transform.position);
        }
        playerControl = InstanceFinder.Find<Player_Control>();
        skillButtonControl = InstanceFinder.Find<Skillbutton_Control>();
        inventoryControl = InstanceFinder.Find<GUI_Inventory>();
        tradeControl = InstanceFinder.Find<trade_control>();
        skillTreeControl = InstanceFinder.Find<GUI_Skilltree>();
        shopControl = InstanceFinder.Find<GUI_shop>();
        dungeonControl = InstanceFinder.Find<Dungeon_Control>();        
        // These are layers 8, 10, 11, 13, 15 and 17, matching the cases of Update's switch. For
        // example, 1 << 8 = 256 selects layer 8 alone, which is all of layerMaskFloor.
        layerMask = ( (1 << 8) | (1 << 10) | (1 << 11) | (1 << 13) | (1 << 15) | (1 << 17) );
        layerMaskFloor = ( 1 << 8);
        // Both arrays hold five entries, matching slots 0–4 used by the loop in Update and by
        // SkillButton00..04.
        skillButtonPressed = new bool[5];
        fingerIDskillButton = new int[5];
    }

    /// <summary>
    /// Space drinks a potion, Alpha1–Alpha5 start skill slots 0–4 and KeypadEnter opens the cheat
    /// GUI. Escape opens options only while the joystick is not held.
    /// </summary>
    private void ExecKeyInput(KeyCode newKey) {
        if (newKey == KeyCode.Space) {
            playerControl.DrinkPotion(false);            
        } else if (newKey == KeyCode.Alpha1) {
            skillButtonControl.InitSkillStart(0);            
        } else if (newKey == KeyCode.Alpha2) {
            skillButtonControl.InitSkillStart(1);
        } else if (newKey == KeyCode.Alpha3) {
            skillButtonControl.InitSkillStart(2);
        } else if (newKey == KeyCode.Alpha4) {
            skillButtonControl.InitSkillStart(3);
        } else if (newKey == KeyCode.Alpha5) {
            skillButtonControl.InitSkillStart(4);
        } else if (newKey == KeyCode.KeypadEnter) {
            gameControl.setGUI(eGuiMode.cheat, true);
        } else if (newKey == KeyCode.Escape) {
            if ((joystickColPressed == false)) gameControl.setGUI(eGuiMode.options, true);
        }
    }

    private void FloorColRelease() {
        floorColPressed = false;
        playerControl.AdjustAutoTargeting(eTargetingWeight.med, eTargetingWeight.min);
    }

    private void FloorColStay(Ray newRay) {
        // While the floor press is held, each frame raycasts up to 50 units against the floor
        // layer only and sends the player to the tile under the pointer, so dragging steers the
        // player. A miss leaves the earlier target in place.
        if (Physics.Raycast(gameCam.transform.position, newRay.direction, out hit,50,layerMaskFloor)) {
             Player_Control.strQueuedTarget target = new Player_Control.strQueuedTarget();
                target.type = eQueuedTargetType.position;
                target.pos = Dungeon_Control.Pos2Tile(hit.point);
                playerControl.userGotoTarget(target);
        }
    }

    private void JoystickColRelease() {
        waitForBackFromAttack = false;
        joystickColPressed = false;
        // initJoystickStop is called only if the player is walking; releasing in any other state
        // leaves that state alone.
        if (playerControl.AI.state == ePlayerState.walk) {
           playerControl.initJoystickStop();
        }
    }

    private void JoystickColStay(Vector2 newJoystickPos) {
        // The wait ends as soon as backFromAttack is true. backFromAttack then forces the send
        // below in this same call, whatever the distance moved.
        if (waitForBackFromAttack & backFromAttack) {
            waitForBackFromAttack = false;
        }

        if (!waitForBackFromAttack) {
            // Example: with joystickSensitivity 10 and oldJoystickPos (100,100), a pointer at
            // (106,106) is about 8.49 away and is ignored. At (108,108) it is about 11.31 away, so
            // it is sent and becomes the new reference.
            if (backFromAttack || Vector2.Distance(newJoystickPos, oldJoystickPos) > joystickSensitivity) {
                    backFromAttack = false;
                oldJoystickPos = newJoystickPos;
            playerControl.initJoystickMove(joystickOrigin, oldJoystickPos,joystickAngle);
            }
        }

    }

    /// <summary>
    /// Touch indices can change between frames, so presses store finger IDs and look up the current
    /// index each frame. Returns -1 when no current touch has that ID.
    /// </summary>
    private int GetIndexByFingerID (int fingerID) {
        for (int i = 0; i < Input.touchCount; ++i) {
            if (Input.GetTouch(i).fingerId == fingerID) return i;
        }
        return -1;
    }

    // A finger is lifted once its touch has ended or was cancelled, or once it is no longer on
    // the screen.
    private bool FingerLifted (int fingerID) {
        // A negative index means the finger is gone. Testing it first keeps GetTouch from being
        // called with -1.
        int index = GetIndexByFingerID(fingerID);
        return index < 0 || Input.GetTouch(index).phase == TouchPhase.Ended || Input.GetTouch(index).phase == TouchPhase.Canceled;
    }

    void Update () {

        if (gameControl.LevelLoadingEvent.dungeonIsReadyToPlay) {
            // A dead player or an active message request drops both held presses, and no new input
            // is handled that frame.
            if (playerControl.AI.dead || gameControl.message.requestActive) {
                floorColPressed = false;
                joystickColPressed = false;
                return;
            }

            if (TeleportReady == false) {
                // Example: with cooldownPortal 10 and 4 seconds elapsed, 4/10 = 0.4 and 0.4 * 0.5
                // = 0.2, so _vOffset = 0.3. It falls from 0.5 to 0 over the cooldown.
                float timeElapsed = Time.time - TeleportLastTime;
                if (timeElapsed > playerControl.cooldownPortal) {
                    TeleportReady = true;
                    matControlPortal.mainTexture = texPortalActive;
                    matControlPortal.SetFloat("_vOffset", 0.0f);
                }
                else {
                    timeElapsed = timeElapsed / playerControl.cooldownPortal;
                    timeElapsed = timeElapsed * 0.5f;
                    matControlPortal.SetFloat("_vOffset", (0.5f - timeElapsed));
                }
            }

            // If the button is no longer held, the flag is cleared and input is handled normally
            // this frame. While it is held, the frame ends at the return below.
            if (waitMouseUp) {
                if (Input.GetMouseButton(0)) {
                    if (gameControl.isTouchScreen) {
                        if (Input.touchCount > 0) {
                            // On touch screens only the first touch is checked; its Ended phase
                            // ends the wait.
                            if (Input.GetTouch(0).phase == TouchPhase.Ended) {
                                waitMouseUp = false;
                                return;
                            }
                        }                       
                    } else {
                        if (Input.GetMouseButtonUp(0)) {
                            waitMouseUp = false;
                        }
                    }
                    // While the press is still in progress, no held or new input is handled this
                    // frame.
                    return;
                } else {
                    waitMouseUp = false;
                }
            }

            if (floorColPressed) {
                if (gameControl.isTouchScreen) {
                    if (FingerLifted(fingerIDfloorCol)) {
                        FloorColRelease();
                    } else {
                        // FingerLifted returned false, so the finger is still present and
                        // GetIndexByFingerID gives a valid index.
                        FloorColStay(gameCam.ScreenPointToRay(Input.GetTouch(GetIndexByFingerID(fingerIDfloorCol)).position));
                    }
                } else {
                    if (Input.GetMouseButtonUp(0)) {
                        FloorColRelease();
                    } else {
                        FloorColStay(gameCam.ScreenPointToRay(Input.mousePosition));
                    }   
                }
            }

            if (joystickColPressed) {
                if (gameControl.isTouchScreen) {
                    if (FingerLifted(fingerIDjoystick)) {
                        JoystickColRelease();
                    } else {
                        // As with the floor press, a finger that is not lifted always has a valid
                        // touch index here.
                        JoystickColStay(Input.GetTouch(GetIndexByFingerID(fingerIDjoystick)).position);
                    }
                } else {
                    if (Input.GetMouseButtonUp(0)) {
                        JoystickColRelease();
                    } else {
                        JoystickColStay(Input.mousePosition);
                    }   
                }
            }

            //From here skill buttons on mousedown/respectively touch
            for (int i = 0; i < 5; ++i) {
                // The release check comes before the InitSkillStart call, so a slot stops on the
                // frame its press ends.
                if (skillButtonPressed[i]) {
                    if (gameControl.isTouchScreen) {
                        if (FingerLifted(fingerIDskillButton[i])) {
                            skillButtonPressed[i] = false;
                        }
                    } else {
                        // With a mouse, a button release clears every held slot, since all of them
                        // share the one button.
                        if (Input.GetMouseButtonUp(0)) {
                            skillButtonPressed[i] = false;
                        }
                    }
                    if (skillButtonPressed[i]) {
                        skillButtonControl.InitSkillStart(i);
                    }
                }
            }

            // New presses and key input are only handled while guiInfo[0] is on and the shop is
            // closed. Presses that are already held keep working above.
            if (gameControl.guiInfo[0].on && !shopControl.guiActive) {
                if (!gameControl.isTouchScreen) {
                    foreach (KeyCode key in scanKey) {
                        if (Input.GetKeyDown(key)) {
                            ExecKeyInput(key);
                            break;
                        }
                    }
                }

                bool pressed = false;
                int fingerID = 0;
                Vector3 pressPos = Vector3.zero;
                if (gameControl.isTouchScreen) {
                    // Only the first touch that began this frame is handled; other touches
                    // beginning in the same frame are ignored.
                    for (int i = 0; i < Input.touchCount; ++i) {
                        if (Input.GetTouch(i).phase == TouchPhase.Began) {
                            pressed = true;
                            pressPos = Input.GetTouch(i).position;
                            fingerID = Input.GetTouch(i).fingerId;
                            break;
                        }
                    }
                } else if (Input.GetMouseButtonDown(0)) {
                    pressed = true;
                    pressPos = Input.mousePosition;
                }

                if (pressed) {
                    Player_Control.strQueuedTarget target = new Player_Control.strQueuedTarget();
                    ray = gameCam.ScreenPointToRay(pressPos);
                    // The nearest hit within 50 units on any masked layer decides the action, so a
                    // GUI collider in front of the floor takes the press.
                    if (Physics.Raycast(gameCam.transform.position, ray.direction, out hit, 50, layerMask)) {
                        switch (hit.transform.gameObject.layer) {
                            case 8://"FloorCol":
                                // A floor press starts only while the joystick is not held and
                                // hints do not lock the screen, and it cancels any pending wait
                                // for an attack to end.
                                if (!joystickColPressed && !gameControl.hintsLockScreenTouch) {
                                    fingerIDfloorCol = fingerID;
                                    floorColPressed = true;
                                    target.type = eQueuedTargetType.position;
                                    target.pos = Dungeon_Control.Pos2Tile(hit.point);
                                    playerControl.userGotoTarget(target);
                                    waitForBackFromAttack = false;
                                }
                                break;
                            case 10://"GUI":
                                switch (hit.collider.gameObject.name) {
                                    case "JoystickCol":
                                        // The joystick starts only while no floor press is held.
                                        // The two presses never begin together, though a floor
                                        // press can block a joystick press and the reverse.
                                        if (!floorColPressed) {
                                            fingerIDjoystick = fingerID;
                                            oldJoystickPos = pressPos;
                                            joystickColPressed = true;
                                            // During an attack or skill, joystick movement waits
                                            // unless the attack is an auto attack. Otherwise
                                            // waitForBackFromAttack keeps its value, which
                                            // JoystickColRelease always resets to false.
                                            if (playerControl.AI.attackStarted ||
                                                playerControl.AI.attackEnding ||
                                                playerControl.AI.state == ePlayerState.meleeAttack ||
                                                playerControl.AI.state == ePlayerState.rangedAttack ||
                                                playerControl.AI.state == ePlayerState.castAttack ||
                                                playerControl.AI.state == ePlayerState.skill) {
                                                waitForBackFromAttack = !playerControl.AI.currentAttackIsAutoAttack;
                                            }
                                            if (!waitForBackFromAttack) {
                                                playerControl.initJoystickMove(joystickOrigin, oldJoystickPos, joystickAngle);
                                            }
                                        }
                                        break;
                                    case "SkillButton":
                                        // The HUD buttons that open GUIs are ignored while the
                                        // joystick is held. The flask and skill buttons below
                                        // still work.
                                        if (!joystickColPressed) {
                                            CcClass.post_show_inter(0, 0L);
                                            skillTreeControl.waitMouseUp = true;
                                            gameControl.setGUI(eGuiMode.skills, true);
                                            gameControl.goSkillButton.SetActive(false);
                                        }
                                        break;
                                    case "StatsButton":
                                        if (!joystickColPressed) {
                                            CcClass.post_show_inter(0, 0L);
                                            gameControl.setGUI(eGuiMode.stats, true);
                                            inventoryControl.waitMouseUp = true;
                                            gameControl.setGUI(eGuiMode.inventory, true);
                                            gameControl.goStatsButton.SetActive(false);
                                        }
                                        break;
                                    case "LootButton":
                                        if (!joystickColPressed) {
                                            CcClass.post_show_inter(0, 0L);
                                            tradeControl.waitMouseUp = true;
                                            tradeControl.EnableGUI();
                                        }
                                        break;
                                    case "PortalButton":
                                        // A portal can only be placed on hell levels once the
                                        // cooldown has ended. Placing one stops joystick movement
                                        // and starts the cooldown that Update shows through
                                        // _vOffset; any other press plays the cannotDo sound.
                                        if ((gameControl.dungeon.type == eLevelType.hell) && (TeleportReady)) {
                                            joystickColPressed = false;
                                            playerControl.initJoystickStop();
                                            TeleportReady = false;
                                            TeleportLastTime = Time.time;
                                            dungeonControl.AddPortal(playerControl.transform.position, playerControl.transform.rotation);
                                            matControlPortal.mainTexture = texPortalLoad;
                                        } else {
                                            //not allowed
                                            gameControl.SfxPlay(eUIsoundType.cannotDo, eUIspeakerType.ambient, null);
                                        }
                                        break;
                                    case "MenuButton":
                                        if (!joystickColPressed) {
                                            gameControl.setGUI(eGuiMode.options, true);
                                        }
                                        break;
                                    case "FlaskControl":
                                        playerControl.DrinkPotion(false);
                                        break;
                                    // The press starts the skill at once, and the loop in Update
                                    // keeps calling InitSkillStart while the same finger or button
                                    // is held.
                                    case "SkillButton00":
                                        skillButtonPressed[0] = true;
                                        fingerIDskillButton[0] = fingerID;
                                        skillButtonControl.InitSkillStart(0);
                                        break;
                                    case "SkillButton01":
                                        skillButtonPressed[1] = true;
                                        fingerIDskillButton[1] = fingerID;
                                        skillButtonControl.InitSkillStart(1);
                                        break;
                                    case "SkillButton02":
                                        skillButtonPressed[2] = true;
                                        fingerIDskillButton[2] = fingerID;
                                        skillButtonControl.InitSkillStart(2);
                                        break;
                                    case "SkillButton03":
                                        skillButtonPressed[3] = true;
                                        fingerIDskillButton[3] = fingerID;
                                        skillButtonControl.InitSkillStart(3);
                                        break;
                                    case "SkillButton04":
                                        skillButtonPressed[4] = true;
                                        fingerIDskillButton[4] = fingerID;
                                        skillButtonControl.InitSkillStart(4);
                                        break;
                                }
                                break;
                            // On this layer the Enemy_Control is taken from the children of the
                            // hit object. Like NPC and portal hits, it is ignored while an arena
                            // request is active.
                            case 11:
                                if (!gameControl.message.arenaRequestActive) {
                                    playerControl.UserAttackEnemy(hit.transform.GetComponentInChildren<Enemy_Control>());
                                }
                                break;
                            case 13:
                                if (!gameControl.message.arenaRequestActive) {
                                    target.type = eQueuedTargetType.npc;
                                    target.npc = hit.transform.GetComponentInChildren<NPC>();
                                    playerControl.userGotoTarget(target);
                                }
                                break;
                            case 15:
                                target.type = eQueuedTargetType.trigger;
                                // The TriggerClass is searched for upward from the hit collider's
                                // transform.
                                target.trigger = hit.transform.GetComponentInParent<TriggerClass>();

                                // The listed trigger types are always accepted. Shrines are
                                // refused while an arena request is active, hellgates need
                                // arcade.sgOpen, and any other type is ignored.
                                if (target.trigger.type == eTriggerType.breakable ||
                                    target.trigger.type == eTriggerType.donation ||
                                    target.trigger.type == eTriggerType.merchant ||
                                    target.trigger.type == eTriggerType.multifunctional ||
                                    target.trigger.type == eTriggerType.stash ||
                                    target.trigger.type == eTriggerType.checkpoint ||
                                    target.trigger.type == eTriggerType.arcadeEntry ||
                                    target.trigger.type == eTriggerType.arcadeExit ||
                                    target.trigger.type == eTriggerType.arcadeUpgrade ||
                                    target.trigger.type == eTriggerType.trigger) {
                                    playerControl.userGotoTarget(target);
                                } else if (!gameControl.message.arenaRequestActive && target.trigger.type == eTriggerType.shrine) {
                                    playerControl.userGotoTarget(target);
                                } else if (target.trigger.type == eTriggerType.hellgate && gameControl.arcade.sgOpen) {
                                    playerControl.userGotoTarget(target);
                                }
                                break;
                            case 17:
                                if (!gameControl.message.arenaRequestActive) {
                                    target.type = eQueuedTargetType.portal;
                                    // Uses the tile of the hit object's own position rather than
                                    // the hit point, so every click on the same portal queues the
                                    // same tile.
                                    target.pos = Dungeon_Control.Pos2Tile(hit.transform.position);
                                    playerControl.userGotoTarget(target);
                                }
                                break;
                        }
                    }
                }
            }
        }
    }

}
