/*
 * Each test builds a fresh Scene and feeds it player input through the Scene helpers (Tap, Press,
 * Drag, Release, Key, Frames) or through raw touches from Input.SetTouches. It then advances the
 * engine frame by frame and asserts on what followed: the player's tile and state, life and
 * potion, the open GUI screens, portals under the dungeon, and the UI audio clip. Screen points
 * come from Scene.ScreenOf, either for a tile's x and y or for a named HUD object. Several tests
 * also read flags on scene.input, such as floorColPressed, joystickColPressed, waitMouseUp and
 * waitForBackFromAttack, to check that a press is held or dropped at the right moment. The private
 * helpers reduce the scene to plain values: counts of portals and of cast starts, a comma-joined
 * list of open screens, and whether a clip is playing.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's taps, holds, drags and keys through Input_Control.
/// </summary>
public class InputTests
{
    /// <summary>
    /// Builds the scene from the touch and hell flags and the seed, with the third Build argument
    /// left false, and turns on game.sleepCheat before returning it.
    /// </summary>
    private static Scene Quiet(bool touch = false, bool hell = false, int seed = 1)
    {
        Scene scene = Scene.Build(touch, hell, false, seed);
        scene.game.sleepCheat = true;
        return scene;
    }

    // A second finger taps the HUD button while finger 0 stays down at finger0.
    private static void SecondFinger(Scene scene, Vector2 finger0, string button)
    {
        Vector2 pos = scene.ScreenOf(button);
        // Finger 1 begins in this frame and ends in the next. Finger 0 is reported Stationary at
        // the same spot in both frames, so it is never released in between.
        Input.SetTouches(new Touch { fingerId = 0, position = finger0, phase = TouchPhase.Stationary }, new Touch { fingerId = 1, position = pos, phase = TouchPhase.Began });
        Engine.RunFrame(Scene.FrameTime);
        Input.SetTouches(new Touch { fingerId = 0, position = finger0, phase = TouchPhase.Stationary }, new Touch { fingerId = 1, position = pos, phase = TouchPhase.Ended });
        Engine.RunFrame(Scene.FrameTime);
    }

    /// <summary>
    /// Only direct children of the dungeon are scanned. A child counts when its name is Portal, its
    /// layer is 17 and Dungeon_Control.Pos2Tile of its world position equals the tile, so two
    /// portals on one tile give 2.
    /// </summary>
    private static int PortalsAt(Scene scene, Vector2Int tile)
    {
        int count = 0;
        Transform dungeon = scene.dungeon.transform;
        for (int i = 0; i < dungeon.childCount; i++)
        {
            GameObject go = dungeon.GetChild(i).gameObject;
            if (go.name == "Portal" && go.layer == 17 && Dungeon_Control.Pos2Tile(go.transform.position) == tile)
                count++;
        }
        return count;
    }

    /// <summary>
    /// True only while the game object's AudioSource is still playing and its current clip has that
    /// name. A clip that has finished, or has been replaced by another, gives false.
    /// </summary>
    private static bool Playing(Scene scene, string clip)
    {
        AudioSource ui = scene.game.GetComponent<AudioSource>();
        return ui.isPlaying && ui.clip.name == clip;
    }

    // Counts the casts begun over the seconds.
    private static int Casts(Scene scene, float seconds)
    {
        int casts = 0;
        // Because casting starts as true, a cast already under way when counting begins is not
        // counted. Only a frame where attackStarted and castAttack both hold, right after a frame
        // where they did not, adds one. For example, the frame pattern yes, yes, no, yes, no, yes
        // gives 2.
        bool casting = true;
        for (float t = 0f; t < seconds; t += Scene.FrameTime)
        {
            Engine.RunFrame(Scene.FrameTime);
            bool now = scene.player.AI.attackStarted && scene.player.AI.state == ePlayerState.castAttack;
            if (now && !casting)
                casts++;
            casting = now;
        }
        return casts;
    }

    private static string Screens(Scene scene)
    {
        // Screen names are the eGuiMode names of the guiInfo entries that are on, in index order,
        // followed by "trade" when the trade control is active. Two open modes therefore come out
        // as a single string such as "stats,inventory".
        List<string> open = new List<string>();
        for (int i = 0; i < scene.game.guiInfo.Length; i++)
        {
            if (scene.game.guiInfo[i].on)
                open.Add(((eGuiMode)i).ToString());
        }
        if (Object.FindObjectOfType<trade_control>().guiActive)
            open.Add("trade");
        return string.Join(",", open);
    }

    [Fact]
    public void TapWalksThereHoldSteersAndReleaseResetsTargeting()
    {
        Scene scene = Quiet();
        scene.Tap(scene.ScreenOf(5f, 9f));
        scene.Frames(1f);
        Assert.Equal(new Vector2Int(5, 9), Play.Tile(scene.player));

        Vector2 start = scene.ScreenOf(8f, 9f);
        scene.Press(start);
        // The drag is the screen offset between the points of tiles (8, 9) and (8, 11), so the
        // held pointer ends over (8, 11).
        Vector2 drag = scene.ScreenOf(8f, 11f) - start;
        scene.Drag(drag.x, drag.y);
        scene.Frames(1.5f);
        Assert.Equal(new Vector2Int(8, 11), Play.Tile(scene.player));
        Assert.True(scene.input.floorColPressed);

        // Setting both weights to 99 first means the assertions below can only pass if Release
        // itself rewrites them. The direction goes back to the med entry and the distance to the
        // min entry of the target arrays.
        scene.player.weightDirection = 99f;
        scene.player.weightDistance = 99f;
        scene.Release();
        Assert.False(scene.input.floorColPressed);
        Assert.Equal(scene.player.targetWeightDirection[(int)eTargetingWeight.med], scene.player.weightDirection);
        Assert.Equal(scene.player.targetWeightDistance[(int)eTargetingWeight.min], scene.player.weightDistance);
    }

    [Fact]
    public void JoystickByFingerWalksThatWayAndStopsOnRelease()
    {
        Scene scene = Quiet(touch: true);
        scene.Press(scene.ScreenOf("JoystickCol"));
        scene.Drag(0f, 100f);
        scene.Frames(0.5f);
        Assert.Equal(new Vector2Int(3, 9), Play.Tile(scene.player));
        Assert.Equal(ePlayerState.walk, scene.player.AI.state);

        scene.Release();
        // The position is taken right after Release, so the equality half a second later shows
        // that the player made no further movement once the joystick was let go.
        Vector3 stop = scene.player.transform.position;
        scene.Frames(0.5f);
        Assert.Equal(stop, scene.player.transform.position);
        Assert.Equal(ePlayerState.idle, scene.player.AI.state);
    }

    [Fact]
    public void JoystickWaitsForAManualAttackToEnd()
    {
        Scene scene = Quiet();
        scene.Tap(scene.ScreenOf(9f, 7f));
        // At most 90 frames are run while waiting for the swing. If it never starts, the assert
        // below fails instead of the loop running on.
        for (int i = 0; i < 90 && !scene.player.AI.attackStarted; i++)
            Engine.RunFrame(Scene.FrameTime);
        Assert.True(scene.player.AI.attackStarted);
        Vector3 swingAt = scene.player.transform.position;

        scene.Press(scene.ScreenOf("JoystickCol"));
        scene.Drag(-100f, 0f);
        Assert.True(scene.input.waitForBackFromAttack);
        Assert.Equal(ePlayerState.meleeAttack, scene.player.AI.state);
        // This loop has no frame cap and runs until the attack ends. The position check after it
        // shows that the joystick, held during the swing, moved nothing until then.
        while (scene.player.AI.attackStarted)
            Engine.RunFrame(Scene.FrameTime);
        Assert.Equal(swingAt, scene.player.transform.position);

        scene.Frames(0.5f);
        // The leftward drag must carry the player more than one unit toward smaller x within half
        // a second once the attack is over.
        Assert.True(scene.player.transform.position.x < swingAt.x - 1f);
    }

    [Fact]
    public void TapOnAnEnemyFightsItToDeath()
    {
        Scene scene = Quiet();
        Enemy_Control skeleton = Play.Enemy(scene, "Skeleton");
        scene.Tap(scene.ScreenOf(9f, 7f));
        scene.Frames(8f);
        // Life is checked to be exactly 0, so the killing blow must not leave it negative.
        Assert.Equal(0f, skeleton.life);
        Assert.False(skeleton.AI.isAlive);
        Assert.Equal(10, scene.player.xp);
        Assert.True(Vector3.Distance(scene.player.transform.position, skeleton.transform.position) <= scene.player.AI.meleeRange);
    }

    // The skeleton that follows the player stops in the gap, its body short of the gap's tile
    // it holds; the player walks to the tile held, the only way there, and kills it.
    [Fact]
    public void TapOnAnEnemyHoldingTheGapReachesIt()
    {
        // Built with Scene.Build instead of Quiet, so game.sleepCheat is not set here and the
        // other Build arguments keep their defaults.
        Scene scene = Scene.Build(seed: 3);
        Enemy_Control skeleton = Play.Enemy(scene, "Skeleton");
        scene.Tap(scene.ScreenOf(3f, 3f));
        scene.Frames(3f);
        Assert.Equal(new Vector2Int(6, 4), skeleton.movement.tile);
        // movement.tile is the tile the skeleton holds. Play.Tile of its body differing from it is
        // the "short of the tile" case described above.
        Assert.NotEqual(skeleton.movement.tile, Play.Tile(skeleton));
        scene.Tap(scene.ScreenOf(6f, 4f));
        scene.Frames(6f);
        Assert.False(skeleton.AI.isAlive);
        Assert.Equal(10, scene.player.xp);
    }

    // A finger cancelled or gone from the screen without an Ended phase lets go of what it held.
    [Fact]
    public void AFingerCancelledOrGoneReleasesTheFloorJoystickAndSkillButton()
    {
        Scene scene = Quiet(touch: true);
        scene.Press(scene.ScreenOf(5f, 9f));
        Input.SetTouches(new Touch { fingerId = 0, position = scene.ScreenOf(5f, 9f), phase = TouchPhase.Canceled });
        scene.Frames(0.2f);
        Assert.False(scene.input.floorColPressed);

        scene.Press(scene.ScreenOf("JoystickCol"));
        // SetTouches with no arguments reports no touches at all, so the finger vanishes without
        // any phase.
        Input.SetTouches();
        scene.Frames(0.2f);
        Assert.False(scene.input.joystickColPressed);

        // This is the same target tap at (19, 7) as in the skill tests below. The only difference
        // from the held-button test is therefore the Canceled phase, which must stop every cast
        // over the next two seconds.
        scene.Tap(scene.ScreenOf(19f, 7f));
        scene.Press(scene.ScreenOf("SkillButton02"));
        Input.SetTouches(new Touch { fingerId = 0, position = scene.ScreenOf("SkillButton02"), phase = TouchPhase.Canceled });
        Assert.Equal(0, Casts(scene, 2f));
    }

    [Fact]
    public void SkillButtonOrKeyCastsTheSlotSkillAtTheTarget()
    {
        Scene scene = Quiet();
        Enemy_Control archer = Play.Enemy(scene, "Archer");
        scene.Tap(scene.ScreenOf(19f, 7f));
        scene.Tap(scene.ScreenOf("SkillButton00"));
        // The tap queues the slot-0 skill and switches the state to castAttack at once, before any
        // further frame runs.
        Assert.Equal(new[] { scene.skillButtons.skill[0] }, scene.player.userAttackList);
        Assert.Equal(ePlayerState.castAttack, scene.player.AI.state);
        scene.Frames(1f);
        Assert.Empty(scene.player.userAttackList);
        Assert.True(archer.life < archer.lifeMax);

        // Number keys map to slots counting from 1, so Alpha5 queues skill[4].
        scene.Key(KeyCode.Alpha5);
        Assert.Equal(new[] { scene.skillButtons.skill[4] }, scene.player.userAttackList);
    }

    [Fact]
    public void SkillButtonHeldByFingerCastsAgainUntilReleased()
    {
        Scene scene = Quiet(touch: true);
        scene.Tap(scene.ScreenOf(19f, 7f));
        scene.Press(scene.ScreenOf("SkillButton02"));
        // Three seconds of holding must start at least two separate casts. Casts does not count
        // one already running, so each counted cast began while the button was down.
        Assert.True(Casts(scene, 3f) >= 2);
        scene.Release();
        Assert.Equal(0, Casts(scene, 2f));
    }

    [Fact]
    public void FlaskOrSpaceDrinksASipButNotFromANearlyEmptyPotion()
    {
        Scene scene = Quiet();
        Player_Control player = scene.player;
        // Life regeneration and potion auto-refill are zeroed so that only sips change the two
        // values. Each sip moves 10 from the potion to the player, for example life 50 to 60 and
        // then 70, potion 40 to 30.
        player.lifeReg = 0f;
        player.potion.autoRefill = 0f;
        player.life = 50f;
        scene.Tap(scene.ScreenOf("FlaskControl"));
        Assert.Equal(60f, player.life);
        // Potion life is compared to one decimal place.
        Assert.Equal(40f, player.potion.life, 1);
        Assert.True(Playing(scene, "potionDrink"));
        scene.Key(KeyCode.Space);
        Assert.Equal(70f, player.life);
        Assert.Equal(30f, player.potion.life, 1);

        player.potion.life = 9f;
        // The one-second wait lets the earlier potionDrink sound stop. Life staying at 70 and the
        // potion at 9 then show that a potion below one sip of 10 gives nothing to either the
        // flask tap or Space.
        scene.Frames(1f);
        scene.Tap(scene.ScreenOf("FlaskControl"));
        scene.Key(KeyCode.Space);
        Assert.Equal(70f, player.life);
        Assert.Equal(9f, player.potion.life);
        Assert.False(Playing(scene, "potionDrink"));
    }

    [Fact]
    public void ButtonsAndKeysOpenTheirScreensAndATapClosesThem()
    {
        Scene scene = Quiet();
        string[] buttons = { "SkillButton", "StatsButton", "LootButton", "MenuButton", "Escape", "KeypadEnter" };
        string[] screens = { "skills", "stats,inventory", "trade", "options", "options", "cheat" };
        for (int i = 0; i < buttons.Length; i++)
        {
            // The first four names are HUD objects looked up with ScreenOf. From index 4 on they
            // are KeyCode names parsed with Enum.Parse, so Escape is expected to open options,
            // like MenuButton, and KeypadEnter the cheat screen.
            if (i < 4)
                scene.Tap(scene.ScreenOf(buttons[i]));
            else
                scene.Key(System.Enum.Parse<KeyCode>(buttons[i]));
            Assert.Equal(screens[i], Screens(scene));
            // A tap on tile (20, 5) must close whatever opened and leave only the hud entry on.
            scene.Tap(scene.ScreenOf(20f, 5f));
            Assert.Equal("hud", Screens(scene));
        }
    }

    [Fact]
    public void OpenScreenTakesNoKeysAndSwallowsTheTapThatClosesIt()
    {
        Scene scene = Quiet();
        scene.player.lifeReg = 0f;
        scene.player.life = 50f;
        scene.Tap(scene.ScreenOf("StatsButton"));
        scene.Key(KeyCode.Space);
        scene.Key(KeyCode.Alpha1);
        Assert.Equal(50f, scene.player.life);
        Assert.Empty(scene.player.userAttackList);
        Assert.Equal("stats,inventory", Screens(scene));

        scene.Press(scene.ScreenOf(6f, 7f));
        // The screen closes on the press itself, and waitMouseUp stays set until the pointer is
        // released, so that same press does not also act on the floor.
        Assert.Equal("hud", Screens(scene));
        Assert.True(scene.input.waitMouseUp);
        scene.Release();
        Assert.False(scene.input.waitMouseUp);
        scene.Frames(1f);
        // The player ends on (3, 7), the same tile the hellgate test expects after its taps are
        // refused, not on the pressed (6, 7). So the swallowed press moved nothing.
        Assert.Equal(new Vector2Int(3, 7), Play.Tile(scene.player));
    }

    [Fact]
    public void PortalButtonInHellPlacesAPortalAndShowsTheCooldown()
    {
        Scene scene = Quiet(hell: true);
        Material button = scene.input.goButtonPortal.GetComponent<Renderer>().material;
        Vector2Int at = Play.Tile(scene.player);
        scene.Tap(scene.ScreenOf("PortalButton"));
        Assert.Equal(1, PortalsAt(scene, at));
        // The portal appears on the player's tile, and the button switches to the loading texture
        // immediately.
        Assert.Equal(scene.input.texPortalLoad, button.mainTexture);
        scene.Frames(4f);
        // Four seconds into the cooldown, the button's _vOffset reads 0.3 to one decimal.
        Assert.Equal(0.3f, button.GetFloat("_vOffset"), 1);

        scene.Tap(scene.ScreenOf("PortalButton"));
        // A tap during the cooldown adds no portal and plays cannotDo instead.
        Assert.Equal(1, PortalsAt(scene, at));
        Assert.True(Playing(scene, "cannotDo"));

        scene.Frames(6.5f);
        // After 10.5 seconds in all, the button shows the active texture with the offset back at
        // 0. A third tap then adds a second portal on the same tile.
        Assert.Equal(scene.input.texPortalActive, button.mainTexture);
        Assert.Equal(0f, button.GetFloat("_vOffset"));
        scene.Tap(scene.ScreenOf("PortalButton"));
        Assert.Equal(2, PortalsAt(scene, at));
    }

    [Fact]
    public void PortalButtonOutsideHellOnlyPlaysCannotDo()
    {
        Scene scene = Quiet();
        scene.Tap(scene.ScreenOf("PortalButton"));
        Assert.Equal(0, PortalsAt(scene, Play.Tile(scene.player)));
        Assert.True(Playing(scene, "cannotDo"));
        // TeleportReady still being true shows that the refused tap outside hell starts no
        // cooldown.
        Assert.True(scene.input.TeleportReady);
    }

    [Fact]
    public void TapOnAnNpcATriggerOrAPortalWalksThere()
    {
        Scene scene = Quiet();
        Vector2Int[] targets = { new Vector2Int(21, 11), new Vector2Int(2, 11), new Vector2Int(5, 5), new Vector2Int(21, 2) };
        foreach (Vector2Int target in targets)
        {
            // Each target is walked to from wherever the previous one ended, with six seconds
            // allowed for each.
            scene.Tap(scene.ScreenOf(target.x, target.y));
            scene.Frames(6f);
            Assert.Equal(target, Play.Tile(scene.player));
        }
    }

    [Fact]
    public void HellgateNeedsItOpenAndAShrineNoArenaRequest()
    {
        Scene scene = Quiet();
        // The hellgate's top lies under the joystick on the screen: tap its side.
        Vector2 hellgate = scene.camera.WorldToScreenPoint(new Vector3(2.35f, 1f, 2f));
        scene.Tap(hellgate);
        // Both taps before the first assertion are refused: the hellgate while arcade.sgOpen is
        // still false, and tile (21, 11) while an arena request is active. The player therefore
        // stays on (3, 7).
        scene.game.message.arenaRequestActive = true;
        scene.Tap(scene.ScreenOf(21f, 11f));
        scene.Frames(2f);
        Assert.Equal(new Vector2Int(3, 7), Play.Tile(scene.player));

        // Once sgOpen is set, the same side tap on the hellgate takes the player to (2, 2).
        scene.game.arcade.sgOpen = true;
        scene.Tap(hellgate);
        scene.Frames(3f);
        Assert.Equal(new Vector2Int(2, 2), Play.Tile(scene.player));
    }

    [Fact]
    public void EscapeWhileTheJoystickIsHeldDoesNothing()
    {
        Scene scene = Quiet();
        scene.Press(scene.ScreenOf("JoystickCol"));
        // Escape is ignored while the joystick is held, and the same key opens options once it is
        // released.
        scene.Key(KeyCode.Escape);
        Assert.Equal("hud", Screens(scene));
        scene.Release();
        scene.Key(KeyCode.Escape);
        Assert.Equal("options", Screens(scene));
    }

    [Fact]
    public void SecondFingerMayDrinkButNotOpenScreensWhileTheJoystickIsHeld()
    {
        Scene scene = Quiet(touch: true);
        scene.player.life = 50f;
        Vector2 joystick = scene.ScreenOf("JoystickCol");
        scene.Press(joystick);
        foreach (string button in new[] { "SkillButton", "StatsButton", "LootButton", "MenuButton", "FlaskControl" })
            SecondFinger(scene, joystick, button);
        Assert.Equal("hud", Screens(scene));
        Assert.Equal(60f, scene.player.life);
    }

    [Fact]
    public void MessageDropsTheHeldJoystick()
    {
        Scene scene = Quiet();
        scene.Press(scene.ScreenOf("JoystickCol"));
        scene.Drag(100f, 0f);
        // An active message request releases the joystick within a few frames, even though the
        // pointer is still down.
        scene.game.message.requestActive = true;
        scene.Frames(0.2f);
        Assert.False(scene.input.joystickColPressed);
        scene.game.message.requestActive = false;
        // The message is cleared before Release, so the still position afterwards shows that the
        // dropped joystick does not resume steering.
        scene.Release();
        Vector3 at = scene.player.transform.position;
        scene.Frames(0.5f);
        Assert.Equal(at, scene.player.transform.position);
    }

    [Fact]
    public void DeathDropsTheHeldFloor()
    {
        Scene scene = Quiet();
        scene.Press(scene.ScreenOf(8f, 9f));
        // A single physical hit of 500 kills the player. The floor press made just before it must
        // be dropped within 0.2 seconds.
        scene.player.GetDamage(new List<DamageClass> { new DamageClass(eDamageType.physic, 500f, 0f, 0f, 0f) }, eEnemyAttackMode.melee);
        scene.Frames(0.2f);
        Assert.True(scene.player.AI.dead);
        Assert.False(scene.input.floorColPressed);
    }
}
