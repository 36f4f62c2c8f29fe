/*
 * Tests enemy behaviour by building a fresh Scene per test, spawning or looking up enemies,
 * advancing time with Frames and asserting on AI state, life, mods and the player. Fight.Clear
 * removes the level's own monsters when a test needs only its own spawns. Tests that call damage
 * or mod methods directly set sleepCheat so the frame loop doesn't act on the enemies in between.
 * Random.InitState fixes the rolls, so two calls after the same seed draw the same numbers.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EnemyTests
{
    /// <summary>
    /// Counts enemies of one nameID still in the normal list; a killed enemy leaves that list, so
    /// the count reads 0 after a death and 1 after a resurrection.
    /// </summary>
    private static int Living(Scene scene, string nameID)
    {
        return scene.spawn.enemies[(int)eEnemyList.normal].FindAll(e => e.nameID == nameID).Count;
    }

    // The skeleton six tiles off in sight wakes, the archer 16 off sleeps; once the
    // player is more than 12 tiles away the skeleton sleeps again.
    [Fact]
    public void AnEnemyWakesInSightAndSleepsAgainOutOfRange()
    {
        Scene scene = Scene.Build();
        Enemy_Control skeleton = Play.Enemy(scene, "Skeleton");
        scene.Frames(0.2f);
        Assert.True(skeleton.AI.isActive);
        Assert.False(Play.Enemy(scene, "Archer").AI.isActive);
        // Tile (22, 1) puts the player more than 12 tiles from the skeleton, which takes it out of
        // wake range.
        scene.player.transform.position = Fight.Pos(22, 1);
        scene.Frames(0.5f);
        Assert.False(skeleton.AI.isActive);
        // Falling asleep also takes the enemy out of the active list, not just its AI flag.
        Assert.DoesNotContain(skeleton, scene.spawn.enemies[(int)eEnemyList.active]);
    }

    // Bait nearer than the player draws the enemy, which hits the bait instead.
    [Fact]
    public void BaitNearerThanThePlayerDrawsTheEnemy()
    {
        Scene scene = Scene.Build();
        // With the player's attack dealing nothing, the skeleton survives long enough to reach and
        // hit the bait.
        scene.player.attack[1].damMin = scene.player.attack[1].damMax = 0f;
        // A life of 1000 gives the bait room to be hit without dying, so any drop below 1000 shows
        // the skeleton hit it.
        scene.dungeon.bait = new Dungeon_Control.strBait { active = true, pos = Fight.Pos(7, 7), life = 1000f };
        Enemy_Control skeleton = Play.Enemy(scene, "Skeleton");
        scene.Frames(6f);
        Assert.Equal(Fight.Pos(7, 7), skeleton.AI.targetPosition);
        Assert.True(scene.dungeon.bait.life < 1000f);
    }

    // Woken within aggro range, the enemy behind a wall sleeps once out of sight longer than
    // agroDuration (5 s); in the arena it stays awake.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AnEnemyOutOfSightTooLongSleepsOutsideTheArena(bool arena)
    {
        Scene scene = Scene.Build(arena: arena);
        Fight.Clear(scene);
        scene.player.transform.position = Fight.Pos(11, 11);
        // Passive sets rushRange to 0, so the skeleton wakes but never closes in, and only the
        // out-of-sight timer changes its state.
        Enemy_Control skeleton = Fight.Spawn(scene, Fight.Passive(scene, 0), 9, 10);
        scene.Frames(0.5f);
        Assert.True(skeleton.AI.isActive);
        scene.player.transform.position = Fight.Pos(15, 10);
        // 4.5 s out of sight is under the 5 s agroDuration, so the skeleton is still awake;
        // another 1.5 s takes it to 6 s.
        scene.Frames(4.5f);
        Assert.True(skeleton.AI.isActive);
        scene.Frames(1.5f);
        Assert.Equal(arena, skeleton.AI.isActive);
    }

    // The skeleton rushes at a harmless player and hits it in melee.
    [Fact]
    public void AnEnemyRushesAtThePlayerAndHitsInMelee()
    {
        Scene scene = Scene.Build();
        scene.player.attack[1].damMin = scene.player.attack[1].damMax = 0f;
        scene.player.defense.rating = 0;
        Enemy_Control skeleton = Play.Enemy(scene, "Skeleton");
        // Steps one frame at a time for at most 300 frames, stopping at the first frame the player
        // loses life.
        for (int i = 0; i < 300 && scene.player.life == scene.player.lifeMax; i++)
        {
            scene.Frames(Scene.FrameTime);
        }
        Assert.True(scene.player.life < scene.player.lifeMax);
        // The skeleton ends with x below 8.5 and within its attack range, so it moved in before
        // hitting.
        Assert.True(skeleton.transform.position.x < 8.5f);
        Assert.True(skeleton.distanceToPlayer <= skeleton.attack.range);
    }

    [Fact]
    public void APathGoesRoundAWallThatBlocksSight()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        Enemy_Control skeleton = Fight.Spawn(scene, Fight.Monster(scene, 0), 11, 10);
        // From (11, 10) the wall blocks sight east to (15, 10) but not north to (11, 6), so the
        // path must detour.
        Assert.False(skeleton.CheckLineOfSight(Fight.Pos(15, 10)));
        Assert.True(skeleton.CheckLineOfSight(Fight.Pos(11, 6)));

        // The search depth is the last argument; 0 here still finds a way round the wall.
        List<Vector2Int> path = scene.dungeon.MakePath(Fight.Pos(11, 10), Fight.Pos(15, 10), 0);
        Assert.Equal(new Vector2Int(15, 10), path[path.Count - 1]);
        // last starts at the start tile, and each step is checked to move exactly one tile, so the
        // path holds the tiles after the start, not the start itself.
        Vector2Int last = new Vector2Int(11, 10);
        foreach (Vector2Int tile in path)
        {
            Assert.True(scene.dungeon.TileIsEmpty(tile));
            Assert.Equal(1, Mathf.Max(Mathf.Abs(tile.x - last.x), Mathf.Abs(tile.y - last.y)));
            // A diagonal step never cuts a wall corner.
            Assert.True(scene.dungeon.TileIsEmpty(new Vector2Int(tile.x, last.y)) && scene.dungeon.TileIsEmpty(new Vector2Int(last.x, tile.y)));
            last = tile;
        }
        // Too small a search depth finds no way round.
        Assert.Empty(scene.dungeon.MakePath(Fight.Pos(11, 10), Fight.Pos(15, 10), 4));
    }

    // A stun (past its 2 s delay from the start) holds the enemy; it recovers enraged and then
    // takes double damage.
    [Fact]
    public void AStunnedEnemyRecoversEnragedAndTakesDoubleDamage()
    {
        Scene scene = Scene.Build();
        Fight.Clear(scene);
        // The skeleton spawns 0.5 s before the 2 s stun delay; the 2.5 s wait passes that delay
        // before the hit.
        Enemy_Control skeleton = Fight.Spawn(scene, Fight.Passive(scene, 0), 5, 8);
        scene.Frames(2.5f);
        skeleton.AttackFromPlayer(scene.player, Fight.Damage(eDamageType.physic, 2f), 100f);
        scene.Frames(0.7f);
        Assert.Equal(eEnemyState.stunned, skeleton.AI.state);
        Assert.False(skeleton.AI.enraged);
        scene.Frames(0.8f);
        Assert.True(skeleton.AI.enraged);
        skeleton.GetDamage(Fight.Damage(eDamageType.physic, 5f));
        // 18 is 30 less the 2 of the stunning hit and twice the 5 of this hit.
        Assert.Equal(18f, skeleton.life);
    }

    // Any elemental multiplier replaces plain physical damage in a hit on the player.
    [Fact]
    public void AnElementalMultiplierReplacesPhysicalDamageInAnEnemyHit()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        scene.player.defense.rating = 0;
        MonsterClass mon = Fight.Monster(scene, 0);
        mon.damMin = 1.5f;
        // damMax is below damMin, and CtC is 0, so no critical roll changes the hit.
        mon.damMax = 0.75f;
        mon.CtC = 0f;
        Enemy_Control plain = Fight.Spawn(scene, mon, 5, 9);
        mon.damFire = 2f;
        Enemy_Control fiery = Fight.Spawn(scene, mon, 5, 10);
        Random.InitState(1);
        plain.MakeDamage();
        // Reseeding to 1 before each hit gives both enemies the same roll. The plain hit takes 3
        // life, from 100 to 97, and the fiery one takes 6, from 97 to 91.
        Assert.Equal(97f, scene.player.life);
        Random.InitState(1);
        fiery.MakeDamage();
        Assert.Equal(91f, scene.player.life);
    }

    // A hit takes life; the killing blow counts no overkill, drops loot and gives xp.
    [Fact]
    public void AnEnemyTakesDamageAndDiesWithLootAndXp()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        Enemy_Control skeleton = Play.Enemy(scene, "Skeleton");
        skeleton.GetDamage(Fight.Damage(eDamageType.physic, 12f));
        // The skeleton starts at 30 life; 12 leaves 18.
        Assert.Equal(18f, skeleton.life);
        skeleton.GetDamage(Fight.Damage(eDamageType.physic, 20f));
        Assert.False(skeleton.AI.isAlive);
        // 12 + 20 = 32 was dealt, but the 2 past the remaining 18 is not counted, so the totals
        // show 30.
        Assert.Equal(30f, scene.game.arcade.damTotalMelee);
        Assert.Equal(30f, scene.game.stats[scene.game.arcade.stageIndex].damageOutMelee);
        Assert.Equal(10, scene.player.xp);
        Assert.Single(Object.FindObjectOfType<floorLoot>().drops);
        Assert.DoesNotContain(skeleton, scene.spawn.enemies[(int)eEnemyList.normal]);
    }

    // Pierce lowers a resistance below 0.99; 0.99 and more is immunity and is not pierced.
    [Fact]
    public void ResistanceLowersDamageAndPierceLowersResistanceButNotImmunity()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        Enemy_Control skeleton = Play.Enemy(scene, "Skeleton");
        skeleton.life = 100f;
        skeleton.resistance[(int)eDamageType.fire] = 0.5f;
        scene.player.pierceEnemyRes[(int)eDamageType.fire] = -0.2f;
        skeleton.resistance[(int)eDamageType.magic] = 0.99f;
        scene.player.pierceEnemyRes[(int)eDamageType.magic] = -0.5f;
        List<DamageClass> damage = Fight.Damage(eDamageType.fire, 10f);
        damage.Add(new DamageClass(eDamageType.physic, 10f, 0f, 0f, 0f));
        damage.Add(new DamageClass(eDamageType.magic, 10f, 0f, 0f, 0f));
        skeleton.GetDamage(damage);
        // Fire resistance 0.5 pierced by -0.2 becomes 0.3, so fire takes 7. Physical takes 10.
        // Magic at 0.99 counts as immunity, ignores the -0.5 pierce and takes 0. 100 - 17 = 83.
        Assert.Equal(83f, skeleton.life, 3);
    }

    // 6 poison over 3 s: 2 a second in ticks below 1, pooled until they reach 1, none after.
    [Fact]
    public void PoisonTicksItsDamagePerSecondOverItsDurationPooled()
    {
        Scene scene = Scene.Build();
        Fight.Clear(scene);
        Enemy_Control skeleton = Fight.Spawn(scene, Fight.Passive(scene, 0), 5, 8);
        scene.Frames(0.5f);
        // 6 poison over 3 s is 2 a second; the first 0.4 s builds only 0.8, under 1, so life stays
        // at 30.
        skeleton.GetDamage(Fight.Damage(eDamageType.poison, 6f, 3f));
        scene.Frames(0.4f);
        Assert.Equal(30f, skeleton.life);
        scene.Frames(1.1f);
        // By 1.5 s about 3 has been dealt, which the range allows for the pooled remainder.
        Assert.InRange(skeleton.life, 26.5f, 28f);
        scene.Frames(2f);
        float after = skeleton.life;
        Assert.InRange(after, 24f, 25.5f);
        // After 3.5 s in all, the full 6 is dealt, and the poison slot is off, so the last second
        // changes nothing.
        Assert.False(skeleton.dotActive[(int)eDamageType.poison]);
        scene.Frames(1f);
        Assert.Equal(after, skeleton.life);
    }

    // Hits below half the level (held to 1..20) are saved until the total reaches it.
    [Fact]
    public void SmallHitsArePooledUnderHalfTheLevel()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        // Levels 1, 10 and 60 give thresholds of 1 (half of 1 raised to 1), 5, and 20 (half of 60
        // held to 20).
        Enemy_Control[] enemies =
        {
            Fight.Spawn(scene, Fight.Monster(scene, 0), 5, 9, eEnemyQualityType.normal, 1),
            Fight.Spawn(scene, Fight.Monster(scene, 0), 5, 10, eEnemyQualityType.normal, 10),
            Fight.Spawn(scene, Fight.Monster(scene, 0), 5, 11, eEnemyQualityType.normal, 60)
        };
        float[] small = { 0.8f, 4f, 15f };
        float[] more = { 0.3f, 2f, 6f };
        for (int i = 0; i < 3; i++)
        {
            enemies[i].GetDamage(Fight.Damage(eDamageType.physic, small[i]));
            Assert.Equal(30f, enemies[i].life);
            enemies[i].GetDamage(Fight.Damage(eDamageType.physic, more[i]));
            // Each second hit lifts the saved total past its threshold (1.1, 6, 21), and the whole
            // pool comes off at once.
            Assert.Equal(30f - small[i] - more[i], enemies[i].life, 3);
        }
    }

    // The corpse lies 2 s, sinks for 3 s, then is destroyed.
    [Fact]
    public void ACorpseSinksThenIsDestroyed()
    {
        Scene scene = Scene.Build();
        Enemy_Control skeleton = Play.Enemy(scene, "Skeleton");
        scene.Frames(1f);
        skeleton.GetDamage(Fight.Damage(eDamageType.physic, 100f));
        // Death at 1 s plus 1.9 s is still inside the 2 s the corpse lies flat.
        scene.Frames(1.9f);
        Assert.Equal(0f, skeleton.transform.position.y);
        scene.Frames(1.5f);
        // At 3.4 s after death the corpse is sinking but not yet destroyed.
        Assert.True(skeleton.transform.position.y < 0f);
        Assert.True(skeleton != null);
        scene.Frames(1.8f);
        // At 5.2 s after death the 2 s lying and 3 s sinking have passed; a destroyed Unity object
        // compares equal to null.
        Assert.True(skeleton == null);
    }

    // A shaman that sees the corpse within 5 tiles brings the skeleton back when it goes down.
    [Fact]
    public void AListenerNearACorpseResurrectsIt()
    {
        Scene scene = Scene.Build();
        Fight.Clear(scene);
        // The shaman (monster 2) stands at (6, 10), two tiles from the skeleton, inside the 5-tile
        // reach.
        Fight.Spawn(scene, Fight.Passive(scene, 2), 6, 10);
        Enemy_Control skeleton = Fight.Spawn(scene, Fight.Passive(scene, 0), 6, 8);
        // Frames run before the kill so both enemies are awake when the skeleton dies.
        scene.Frames(3.5f);
        skeleton.GetDamage(Fight.Damage(eDamageType.physic, 100f));
        Assert.Equal(0, Living(scene, "Skeleton"));
        scene.Frames(4f);
        Assert.Equal(1, Living(scene, "Skeleton"));
    }

    // A rare spawn gets an aura; a damage aura pulses to a normal enemy in range.
    [Fact]
    public void ARareEnemysAuraPulsesToNearbyNormalEnemies()
    {
        Scene scene = Scene.Build();
        Fight.Clear(scene);
        Enemy_Control rare = Fight.Spawn(scene, Fight.Passive(scene, 0), 5, 7, eEnemyQualityType.rare);
        Assert.NotEqual(eAuraType.none, rare.auraType);
        Enemy_Control near = Fight.Spawn(scene, Fight.Passive(scene, 0), 7, 7);
        Enemy_Control far = Fight.Spawn(scene, Fight.Passive(scene, 0), 12, 7);
        // The aura is set explicitly so the test knows its type, whatever type the rare spawn
        // rolled.
        rare.InitAura(eAuraType.damage, 0.5f, scene.spawn.auraRange);
        scene.Frames(4.5f);
        // The base damMax is 4; the 0.5 aura makes it 6 for the enemy at (7, 7), while the one at
        // (12, 7) is out of range and keeps 4.
        Assert.Equal(6f, near.attack.damMax, 3);
        Assert.Equal(4f, far.attack.damMax, 3);
    }

    [Fact]
    public void AModOfTheSameTypeReplacesTheOldOneAndExpires()
    {
        Scene scene = Scene.Build();
        Fight.Clear(scene);
        Enemy_Control skeleton = Fight.Spawn(scene, Fight.Passive(scene, 0), 5, 8);
        scene.Frames(0.5f);
        skeleton.AddModOverTime(eEnemyMod.damage, 1f, 1f);
        // A factor of 1 doubles damMax from 4 to 8.
        Assert.Equal(8f, skeleton.attack.damMax, 3);
        scene.Frames(0.5f);
        // The new 0.5 mod for 2 s replaces the running one, so damMax reads 6, not a sum with the
        // old 8.
        skeleton.AddModOverTime(eEnemyMod.damage, 0.5f, 2f);
        scene.Frames(1f);
        Assert.Equal(6f, skeleton.attack.damMax, 3);
        scene.Frames(1.5f);
        // 2.5 s after the second mod, its 2 s have run out and damMax is back at 4.
        Assert.Equal(4f, skeleton.attack.damMax, 3);
    }

    [Fact]
    public void AttackSpeedKeepsItsFractionButNotBelowAFifthOfASecond()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        Enemy_Control skeleton = Play.Enemy(scene, "Skeleton");
        skeleton.AddModOverTime(eEnemyMod.attackSpeed, 0.9f, 10f);
        // Speeds show a base of 1: +0.9 gives 1.9. Each later mod replaces the last, so -0.5 gives
        // 0.5.
        Assert.Equal(1.9f, skeleton.attack.speed, 3);
        skeleton.AddModOverTime(eEnemyMod.attackSpeed, -0.5f, 10f);
        Assert.Equal(0.5f, skeleton.attack.speed, 3);
        skeleton.AddModOverTime(eEnemyMod.attackSpeed, -0.9f, 10f);
        // -0.9 would give 0.1, which is held at the 0.2 floor.
        Assert.Equal(0.2f, skeleton.attack.speed);
    }

    // Block is capped at 35%, but at 75% for an enemy with an immortal aura.
    [Fact]
    public void BlockIsCappedAt35PercentOr75WithAnImmortalAura()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        MonsterClass mon = Fight.Monster(scene, 0);
        mon.toBlock = 0.5f;
        // A toBlock of 0.5 is cut to the normal 0.35 cap.
        Assert.Equal(0.35f, Fight.Spawn(scene, mon, 5, 9).defense.toBlock);
        Enemy_Control guard = Fight.Spawn(scene, mon, 5, 10);
        guard.InitAura(eAuraType.immortal, 0.2f, scene.spawn.auraRange);
        guard.AddModOverTime(eEnemyMod.ctB, 0.2f, 10f, eAuraType.immortal);
        // With the immortal aura the cap is 0.75, so +0.2 yields 0.6 unclipped; a +1 mod is
        // clipped to 0.75.
        Assert.Equal(0.6f, guard.defense.toBlock, 3);
        guard.AddModOverTime(eEnemyMod.ctB, 1f, 10f, eAuraType.immortal);
        Assert.Equal(0.75f, guard.defense.toBlock, 3);
    }

    // A champion is scaled up, its enemy_dif material gets the quality's fx shader,
    // the outline its colour, life and xp the quality's scale; its parts are found by tag.
    [Fact]
    public void AChampionIsSetUpFromItsMonsterAndQuality()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        Enemy_Control champion = Fight.Spawn(scene, Fight.Monster(scene, 0), 5, 9, eEnemyQualityType.champion);
        Assert.InRange(champion.transform.localScale.x, 1.25f, 1.35f);
        // A champion has twice the normal life and xp: 30 becomes 60 and 10 becomes 20.
        Assert.Equal(60f, champion.lifeMax);
        Assert.Equal(60f, champion.life);
        Assert.Equal(20, champion.xp);
        Assert.Equal("Skeleton", champion.nameID);
        Material[] mats = null;
        for (int i = 0; i < champion.transform.childCount; i++)
        {
            Transform part = champion.transform.GetChild(i);
            // Parts are told apart by tag: the mesh's materials are kept, and the overlay parts
            // must start hidden.
            if (part.tag == "mesh")
            {
                mats = part.GetComponent<Renderer>().materials;
            }
            else if (part.tag == "outline" || part.tag == "fxChilled" || part.tag == "specialEffectDeath")
            {
                Assert.False(part.gameObject.activeSelf);
            }
        }
        Assert.Equal("shader/enemy_fx", mats[0].shader.name);
        Assert.Equal(Color.blue, mats[0].GetColor("_fxColor"));
        Assert.Equal("shader/outline", mats[1].shader.name);
        Assert.Equal(Color.blue, mats[1].GetColor("_Color"));
        // The level's normal skeleton keeps unit scale, so the scale-up is only for the champion.
        Assert.Equal(Vector3.one, Play.Enemy(scene, "Skeleton").transform.localScale);
    }

    // The level's monsters roll their quality as they spawn; with seed 1 the archer is a rare
    // with an aura and the spitter in the shaman's room a champion.
    [Fact]
    public void TheLevelsMonstersRollTheirQuality()
    {
        // Build seeds the random state, so the rolled qualities are fixed for each run.
        Scene scene = Scene.Build();
        Enemy_Control archer = Play.Enemy(scene, "Archer");
        Assert.Equal(eEnemyQualityType.rare, archer.quality);
        Assert.Equal(90f, archer.lifeMax);
        Assert.NotEqual(eAuraType.none, archer.auraType);
        Assert.Equal(eEnemyQualityType.champion, Play.Enemy(scene, "Spitter").quality);
        Assert.Equal(eEnemyQualityType.normal, Play.Enemy(scene, "Skeleton").quality);
    }

    // Nearest first, ties by lowest life; lowest life; lowest weight; help distance
    // descending.
    [Fact]
    public void EnemiesAreOrderedByDistanceLifeWeightAndHelpDistance()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        Enemy_Control a = Play.Enemy(scene, "Skeleton");
        Enemy_Control b = Play.Enemy(scene, "Archer");
        Enemy_Control c = Play.Enemy(scene, "Shaman");
        a.distanceToPlayer = 3f;
        b.distanceToPlayer = 3f;
        c.distanceToPlayer = 1f;
        a.life = 20f;
        b.life = 10f;
        c.life = 30f;
        a.sortWeight = -1f;
        b.sortWeight = 2f;
        c.sortWeight = 5f;
        a.helpDistance = 1f;
        b.helpDistance = 9f;
        c.helpDistance = 4f;
        List<Enemy_Control> list = new List<Enemy_Control> { a, b, c };
        // Only the first slot is checked, because a and b tie on distance 3 and this sort has no
        // tie-break.
        list.Sort(Enemy_Control.CompareAIDist);
        Assert.Same(c, list[0]);
        list.Sort(Enemy_Control.CompareAIDistHP);
        // c at distance 1 leads; a and b tie at 3, and b's lower life (10 against 20) puts it
        // before a.
        Assert.Equal(new[] { c, b, a }, list);
        list.Sort(Enemy_Control.CompareAILife);
        Assert.Equal(new[] { b, a, c }, list);
        list.Sort(Enemy_Control.CompareWeight);
        // Weights -1, 2, 5 order a, b, c, lowest first.
        Assert.Equal(new[] { a, b, c }, list);
        list.Sort(Enemy_Control.CompareHelpDist);
        // Help distances 9, 4, 1 order b, c, a, largest first.
        Assert.Equal(new[] { b, c, a }, list);
    }
}
