using UnityEngine;
using Xunit;

public class PlayerTests
{
    // The level's skeleton awake with the player one tile off, then frozen for direct calls.
    private static Enemy_Control SkeletonInReach(Scene scene)
    {
        Enemy_Control skeleton = Play.Enemy(scene, "Skeleton");
        scene.player.transform.position = Fight.Pos(8, 7);
        scene.Frames(0.1f);
        scene.game.sleepCheat = true;
        scene.player.AI.attackMode = eAttackMode.melee;
        return skeleton;
    }

    // Out of melee range nothing happens; in range the hit wounds and refills the potion.
    [Fact]
    public void HitEnemyInMeleeRangeWoundsTheEnemyAndRefillsThePotion()
    {
        Scene scene = Scene.Build();
        Enemy_Control skeleton = Play.Enemy(scene, "Skeleton");
        scene.Frames(0.1f);
        scene.game.sleepCheat = true;
        scene.player.potion.life = 10f;
        scene.player.HitEnemy(skeleton);
        Assert.Equal(skeleton.lifeMax, skeleton.life);
        Assert.Equal(10f, scene.player.potion.life);

        scene.game.sleepCheat = false;
        SkeletonInReach(scene);
        Random.InitState(1);
        scene.player.HitEnemy(skeleton);
        Assert.True(skeleton.life < skeleton.lifeMax);
        Assert.Equal(10.5f, scene.player.potion.life);

        // Magic drawn from a melee hit's physical damage follows the damage rolled, not the cast force.
        float before = skeleton.life;
        scene.player.cast.force = 0f;
        scene.player.HitEnemy(skeleton, new UserAttack { attackMode = eAttackMode.melee, damageMagicFromPhys = 1f, removePhysDamage = true });
        Assert.True(skeleton.life < before);
    }

    [Fact]
    public void HitChanceIsHeldBetweenFiveAndNinetyFivePercent()
    {
        Scene scene = Scene.Build();
        Enemy_Control skeleton = SkeletonInReach(scene);
        skeleton.defense.toBlock = 0f;
        // Ratings make a hit certain (chance 1.98), yet a roll of 0.995 misses.
        skeleton.defense.rating = 0;
        scene.player.lvl = 99;
        Random.InitState(12);
        scene.player.HitEnemy(skeleton);
        Assert.Equal(skeleton.lifeMax, skeleton.life);
        // An attack rating of 0 makes a hit impossible, yet a roll of 0.0003 hits.
        skeleton.defense.rating = 100;
        scene.player.attack[1].rating = 0f;
        Random.InitState(146);
        scene.player.HitEnemy(skeleton);
        Assert.True(skeleton.life < skeleton.lifeMax);
    }

    [Fact]
    public void ABlockStopsFirePhysicalAndBleedingButNotPoisonIceLightningOrMagic()
    {
        Scene scene = Scene.Build();
        Enemy_Control skeleton = SkeletonInReach(scene);
        skeleton.defense.toBlock = 1f;
        skeleton.life = 1000f;
        Player_Control.AttackComponent a = scene.player.attack[1];
        a.damFire = a.damFireMax = 10f;
        a.damMagic = 10f;
        a.damIce = a.damIceMax = 10f;
        a.damLightning = a.damLightningMax = 10f;
        a.damPoison = 10f;
        a.chanceBleeding = 100f;
        scene.player.attack[1] = a;
        Random.InitState(1);
        scene.player.HitEnemy(skeleton);
        Assert.Equal(970f, skeleton.life, 3);
        Assert.True(skeleton.dotActive[(int)eDamageType.poison]);
        Assert.False(skeleton.dotActive[(int)eDamageType.bleeding]);
    }

    // An area skill hits the others within its range of the player at its second damage (half),
    // and each enemy hit refills the potion.
    [Fact]
    public void AWhirlwindHitsOthersInItsRangeAtItsSecondDamage()
    {
        Scene scene = Scene.Build();
        Fight.Clear(scene);
        Enemy_Control main = Fight.Spawn(scene, Fight.Passive(scene, 0), 4, 7);
        Enemy_Control near = Fight.Spawn(scene, Fight.Passive(scene, 0), 3, 9);
        Enemy_Control far = Fight.Spawn(scene, Fight.Passive(scene, 0), 7, 7);
        scene.Frames(0.2f);
        scene.game.sleepCheat = true;
        scene.player.AI.attackMode = eAttackMode.melee;
        scene.player.potion.life = 10f;
        UserAttack whirlwind = scene.skillButtons.skill[3];
        whirlwind.ignoreDefenseRating = whirlwind.ignoreCtB = true;
        scene.player.HitEnemy(main, whirlwind, 10f, eDamageType.physic);
        Assert.Equal(20f, main.life);
        Assert.Equal(25f, near.life);
        Assert.Equal(30f, far.life);
        Assert.Equal(11f, scene.player.potion.life);
    }

    // Once the skeleton fights, the player picks it, walks up and kills it unordered.
    [Fact]
    public void ThePlayerFightsOnItsOwnOnceAnEnemyFights()
    {
        Scene scene = Scene.Build();
        Enemy_Control skeleton = Play.Enemy(scene, "Skeleton");
        scene.Frames(10f);
        Assert.False(skeleton.AI.isAlive);
        Assert.Equal(10, scene.player.xp);
    }

    // With the direction weight at its most, the enemy in front is picked over a nearer one
    // behind the player (angleToPlayer is 0 toward the enemy faced, the lower weight wins).
    [Fact]
    public void AutoTargetingPrefersTheEnemyThePlayerFaces()
    {
        Scene scene = Scene.Build();
        Fight.Clear(scene);
        scene.player.transform.position = Fight.Pos(6, 8);
        scene.player.AdjustAutoTargeting(eTargetingWeight.max);
        Enemy_Control front = Fight.Spawn(scene, Fight.Monster(scene, 0), 6, 12);
        Enemy_Control behind = Fight.Spawn(scene, Fight.Monster(scene, 0), 6, 5);
        for (int i = 0; i < 90 && !scene.player.AI.haveNextTargetEnemy; i++)
        {
            scene.Frames(Scene.FrameTime);
        }
        Assert.Same(front, scene.player.AI.nextTargetEnemy);
    }

    // Regeneration and potion refill each second, then enemy hits down to death.
    [Fact]
    public void LifeRegeneratesUntilEnemyHitsKillThePlayer()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        Player_Control p = scene.player;
        p.life = 50f;
        p.potion.life = 10f;
        scene.Frames(2.5f);
        Assert.Equal(52f, p.life);
        Assert.Equal(11f, p.potion.life);

        Enemy_Control skeleton = Play.Enemy(scene, "Skeleton");
        for (int i = 0; i < 500 && !p.AI.dead; i++)
        {
            skeleton.MakeDamage();
        }
        Assert.True(p.AI.dead);
        scene.Frames(1.5f);
        Assert.Equal(0f, p.life);
        Assert.Equal(0.5f, p.lifeMat.GetFloat("_vOffset"));
        Assert.True(p.deathScreen.enabled);
    }

    [Fact]
    public void AutoHealDrinksTheWholePotionOnlyBelowItsShareAfterARegenerationStep()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        Player_Control p = scene.player;
        p.AI.autoHealActive = true;
        p.life = 35f;
        scene.Frames(1.1f);
        Assert.Equal(36f, p.life);
        Assert.Equal(50f, p.potion.life);

        p.GetDamage(Fight.Damage(eDamageType.physic, 16f), eEnemyAttackMode.melee);
        Assert.True(p.deathScreen.enabled);
        Assert.Equal(20f, p.life);
        scene.Frames(1f);
        Assert.Equal(71f, p.life);
        Assert.Equal(0f, p.potion.life);
        Assert.False(p.deathScreen.enabled);
    }

    // A throw within reach lands where aimed; a farther one is pulled back to the reach.
    [Fact]
    public void GrenadeTargetIsKeptWithinReach()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        Assert.Equal(new Vector2Int(5, 9), scene.player.GetGrenadeTarget(Fight.Pos(5, 9), 4f));
        Assert.Equal(new Vector2Int(7, 7), scene.player.GetGrenadeTarget(Fight.Pos(11, 7), 4f));
    }

    [Fact]
    public void GrenadeTargetOnAWallOrAHoleFallsBackToTheNearestFloor()
    {
        Scene scene = Scene.Build();
        scene.game.sleepCheat = true;
        Assert.Equal(new Vector2Int(12, 10), scene.player.GetGrenadeTarget(new Vector3(13f, 0f, 10f), Fight.Pos(10, 10)));
        Assert.Equal(new Vector2Int(19, 9), scene.player.GetGrenadeTarget(new Vector3(17f, 0f, 9f), Fight.Pos(21, 9)));
    }
}
