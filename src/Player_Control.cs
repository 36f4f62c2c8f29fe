using System.Collections.Generic;
using UnityEngine;

public partial class Player_Control : MonoBehaviour
{
    public void HitEnemy(Enemy_Control enemyToAttack, UserAttack newUserAttack = null, float forceDamage = 0f, eDamageType forceDamageType = eDamageType.bleeding)
    {
        // Reach starts at melee range and is widened to 20 for casts and ranged attacks. Casts are
        // checked first, so a cast counts as ranged in the stage stats even while the attack mode
        // is melee.
        float reach = AI.meleeRange;
        if (newUserAttack != null && newUserAttack.isCast)
        {
            reach = 20f;
            // Per-stage attack counters are only kept outside arena mode, and they are indexed by
            // the current arcade stage.
            if (remote.gameControl.gameSettings.arcadeMode != eArcadeMode.arena)
            {
                remote.gameControl.stats[remote.gameControl.arcade.stageIndex].attackRanged += 1;
            }
        }
        else if (AI.attackMode == eAttackMode.melee)
        {
            reach = AI.meleeRange;
            if (remote.gameControl.gameSettings.arcadeMode != eArcadeMode.arena)
            {
                remote.gameControl.stats[remote.gameControl.arcade.stageIndex].attackMelee++;
            }
        }
        else if (AI.attackMode == eAttackMode.ranged)
        {
            reach = 20f;
            if (remote.gameControl.gameSettings.arcadeMode != eArcadeMode.arena)
            {
                remote.gameControl.stats[remote.gameControl.arcade.stageIndex].attackRanged += 1;
            }
        }
        // The range check uses the reach chosen above: 20 for casts and ranged attacks, melee
        // range otherwise. A dead player, a missing or dead target, or a target out of range ends
        // the attack. A queued manual attack is dropped so it is not retried.
        if (AI.dead || enemyToAttack == null || !enemyToAttack.AI.isAlive || enemyToAttack.distanceToPlayer > reach)
        {
            if (!AI.currentAttackIsAutoAttack)
            {
                // Only manual attacks are dropped; an auto-attack that fails the check leaves the
                // user attack queue untouched.
                RemoveUserAttack(false);
            }
            return;
        }
        //wakeup
        if (enemyToAttack.AI.state == eEnemyState.observe)
        {
            enemyToAttack.AI.state = eEnemyState.goAgressive;
            enemyToAttack.AI.doInit = true;
        }

        // Base knockback and stun chances come from the current attack mode's stats; the user
        // attack and lightning damage add to them later, and a miss zeroes both.
        float hitKnockBackMod = attack[(int)AI.attackMode].knockBack;
        float hitStunMod = attack[(int)AI.attackMode].stunChance;


        // A queued melee user attack replaces the passed attack when the player is in melee mode.
        // It is taken off the queue here so that it is applied exactly once.
        if (AI.attackMode == eAttackMode.melee && userAttackList.Count > 0 && userAttackList[0].attackMode == eAttackMode.melee)
        {
            newUserAttack = userAttackList[0];
            RemoveUserAttack(false);
        }

        //chance tH
        float chanceToHit = 0f;
        float enemyR = enemyToAttack.defense.rating;
        // The target-defense reduction is a percentage that combines the total with the melee or
        // ranged part; the ranged part is chosen by the enemy's attack mode, not the player's.
        float tDefRed = defense.targetDefenseDecTotal + defense.targetDefenseDecMelee;
        if (enemyToAttack.attack.mode == eEnemyAttackMode.ranged)
        {
            tDefRed = defense.targetDefenseDecTotal + defense.targetDefenseDecRanged;
        }
        tDefRed = Mathf.Clamp(tDefRed, 0f, init.maxTarDefDecrease);
        // Example: rating 200 with a 25% reduction gives 200 - 200 * 25 / 100 = 150. The clamp
        // above keeps the reduction between 0 and init.maxTarDefDecrease.
        enemyR = enemyR - enemyR * tDefRed / 100f;
        float atkR = 0f;
        if (newUserAttack != null && newUserAttack.isCast)
        {
            atkR = cast.attackRating;
        }
        else
        {
            atkR = attack[(int)AI.attackMode].rating;
        }
        // Rating ratio times level ratio, doubled, so equal ratings and levels give 0.5. Example:
        // atkR 120 against enemyR 80 at levels 10 and 10 gives 2 * 120 / 200 * 10 / 20 = 0.6.
        chanceToHit = 2f * atkR / (atkR + enemyR) * lvl / (lvl + enemyToAttack.lvl);
        //cap things
        chanceToHit = Mathf.Clamp(chanceToHit, 0.05f, 0.95f);


        // A miss happens when the roll exceeds the hit chance. Later rules (ignoreDefenseRating,
        // disabled targets, two-hand melee) can still force a hit.
        bool isMiss = (Random.value > chanceToHit);
        float toBlock = enemyToAttack.defense.toBlock;
        if (AI.attackMode == eAttackMode.ranged)
        {
            if (AI.pierceChance > 0)
            {
                // Pierce scales the enemy's block chance down by a percentage. Example: toBlock
                // 0.3 with pierceChance 50 gives 0.15.
                toBlock = toBlock * (1f - (AI.pierceChance / 100f));
            }
        }


        //enemy attack block
        bool didBlock = (Random.value < toBlock);

        //userAttack modifiers
        float userAttackPhysicModifier = 1f;

        // Copies the user attack's values per damage type into a full list, one entry for each
        // type. The cast from the index relies on eDamageTypeNames being in the same order as
        // eDamageType.
        List<DamageClass> userAttackDamageList = new List<DamageClass>();
        if (newUserAttack != null)
        {
            for (int i = 0; i < eDamageTypeNames.Length; i++)
            {
                userAttackDamageList.Add(new DamageClass((eDamageType)i, GetDamageByType(newUserAttack.damageList, (eDamageType)i).x, GetDamageByType(newUserAttack.damageList, (eDamageType)i).y, GetDamageByType(newUserAttack.damageList, (eDamageType)i).z, 0f));
            }
            
            userAttackPhysicModifier = newUserAttack.damageModifierPhysic;
            // A zero physical modifier is treated as 1, so a user attack that leaves it unset does
            // not wipe out physical damage.
            if (userAttackPhysicModifier == 0f)
            {
                userAttackPhysicModifier = 1f;
            }
            if (newUserAttack.ignoreDefenseRating)
            {
                isMiss = false;
            }
            if (newUserAttack.ignoreCtB)
            {
                didBlock = false;
            }
            hitKnockBackMod += newUserAttack.knockBackChance;
            hitStunMod += newUserAttack.stunChance;
        }



        // Blinded, stunned, fleeing or frozen targets can neither dodge nor block.
        if (enemyToAttack.AI.state == eEnemyState.blinded || enemyToAttack.AI.state == eEnemyState.stunned ||
        enemyToAttack.AI.state == eEnemyState.flee ||
        enemyToAttack.AI.state == eEnemyState.frozen)
        {
            //no block
            isMiss = false;
            didBlock = false;
        }
        //two hand melee
        if (AI.attackMode == eAttackMode.melee && attEquip[(int)eAttackTypes.melee].twoHand)
        {
            //no block
            isMiss = false;
            didBlock = false;
        }

        //CALCULATE DAMAGE

        float physDamReceived = 0f;
        float fireDamReceived = 0f;
        float magicDamAdded = 0f;
        Vector3 iceDamAdded = Vector3.zero;
        Vector3 lightningDamAdded = Vector3.zero;
        Vector3 poisDamAdded = Vector3.zero;
        Vector2 bleedingDamAdded = Vector2.zero;


        // Forced damage skips all rolls and user attack bonuses but still passes through the miss
        // and block rules below. Poison, ice and lightning get fixed durations of 6, 3 and 1.
        if (forceDamage > 0)
        {
            switch (forceDamageType)
            {
                case eDamageType.physic:
                    physDamReceived = forceDamage;
                    break;
                case eDamageType.fire:
                    fireDamReceived = forceDamage;
                    break;
                case eDamageType.poison:
                    poisDamAdded = new Vector3(forceDamage, 6f, 0f);
                    break;
                case eDamageType.magic:
                    magicDamAdded = forceDamage;
                    break;
                case eDamageType.ice:
                    iceDamAdded = new Vector3(forceDamage, 3f, 0f);
                    break;
                case eDamageType.lightning:
                    lightningDamAdded = new Vector3(forceDamage, 1f, 0f);
                    break;
            }
        }

        else
        {
            // Non-cast attacks roll weapon physical damage, add the user attack's physical value,
            // then scale it by the physical modifier.
            if (newUserAttack == null || !newUserAttack.isCast)
            {
                //dir phys Damage
                physDamReceived = Random.Range(attack[(int)AI.attackMode].damMin, attack[(int)AI.attackMode].damMax);
                physDamReceived += GetDamageByType(userAttackDamageList, eDamageType.physic).x;
                if (userAttackPhysicModifier != 0f)
                {
                    physDamReceived *= userAttackPhysicModifier;
                }

                // critHappened is a field rather than a local. It is reset here and read later
                // when the damage is passed to the targets and when the impact sound is chosen.
                critHappened = false;

                if (Random.value < attack[(int)AI.attackMode].critChance / 100f)
                {
                    critHappened = true;
                    // The crit multiplier is rolled between 1.5 and (critDamage + 100) / 100.
                    // Example: critDamage 150 gives a factor between 1.5 and 2.5.
                    physDamReceived *= Random.Range(1.5f, (attack[(int)AI.attackMode].critDamage + 100f) / 100f);
                }

                if (newUserAttack != null && !newUserAttack.isCast)
                {
                    float durMod = 1f;
                    // Durability wear is split across a multishot. Example: 3 arrows each cost one
                    // third of a normal hit.
                    if (newUserAttack.multiShotArrowCount > 0)
                    {
                        durMod /= newUserAttack.multiShotArrowCount;
                    }
                    remote.inventoryControl.UpdateDurability(AI.attackMode, 0f, durMod);
                }
            }
            else if (newUserAttack != null && newUserAttack.isCast)
            {
                // A cast's physical damage comes from cast.force times the modifier, plus any flat
                // bonus. Example: force 40 with modifier 1.5 gives 60.
                if (newUserAttack.damageModifierPhysic > 0f)
                {
                    physDamReceived += cast.force * userAttackPhysicModifier;
                }
                if (newUserAttack.addPhysDam > 0f)
                {
                    physDamReceived += newUserAttack.addPhysDam;
                }

                if (physDamReceived > 0f)
                {
                    // The damageTotal component is a percentage bonus, so 20 turns 60 into 72.
                    // Casts roll their crit chance from the critChTotal component.
                    physDamReceived *= (getComp(component, eCompType.damageTotal).x + 100f) / 100f;
                    critHappened = false;

                    if (Random.value < getComp(component, eCompType.critChTotal).x / 100f)
                    {
                        critHappened = true;
                        physDamReceived *= (attack[(int)AI.attackMode].critDamage + 100f) / 100f;
                    }
                }
            }

            //fire Damage
            if (newUserAttack == null || !newUserAttack.isCast)
            {
                fireDamReceived = Random.Range(attack[(int)AI.attackMode].damFire, attack[(int)AI.attackMode].damFireMax);
                fireDamReceived += GetDamageByType(userAttackDamageList, eDamageType.fire).x;
                if (newUserAttack != null && newUserAttack.damageFireFromPhys > 0f)
                {
                    // Fire converted from physical damage is computed after the crit has been
                    // applied, so crits also raise the converted damage. The conversions for
                    // magic, ice, poison, lightning and bleeding below follow the same rule.
                    fireDamReceived += physDamReceived * newUserAttack.damageFireFromPhys;
                }
                if (newUserAttack != null && newUserAttack.addFireDam > 0f)
                {
                    fireDamReceived += newUserAttack.addFireDam;
                }
            }
            else if (newUserAttack != null && newUserAttack.isCast)
            {
                if (newUserAttack.addFireDam > 0f)
                {
                    fireDamReceived += newUserAttack.addFireDam;
                }
                if (newUserAttack.damageFireFromPhys > 0f)
                {
                    fireDamReceived += cast.force * newUserAttack.damageFireFromPhys;
                }

                // The fireTotal component's random range, from x to y, is only added when the cast
                // already has some fire damage.
                if (fireDamReceived > 0f)
                {
                    fireDamReceived += Random.Range(getComp(component, eCompType.fireTotal).x, getComp(component, eCompType.fireTotal).y);
                }
            }


            //magic Damage
            if (newUserAttack == null || !newUserAttack.isCast)
            {
                magicDamAdded = attack[(int)AI.attackMode].damMagic;
                magicDamAdded += GetDamageByType(userAttackDamageList, eDamageType.magic).x;
                if (newUserAttack != null && newUserAttack.damageMagicFromPhys > 0f)
                {
                    magicDamAdded += physDamReceived * newUserAttack.damageMagicFromPhys;
                }
                if (newUserAttack != null && newUserAttack.addMagicDam > 0f)
                {
                    magicDamAdded += newUserAttack.addMagicDam;
                }
            }
            else if (newUserAttack != null && newUserAttack.isCast)
            {
                if (newUserAttack.addMagicDam > 0f)
                {
                    magicDamAdded += newUserAttack.addMagicDam;
                }
                if (newUserAttack.damageMagicFromPhys > 0f)
                {
                    magicDamAdded += cast.force * newUserAttack.damageMagicFromPhys;
                }

                if (magicDamAdded > 0f)
                {
                    magicDamAdded += getComp(component, eCompType.magicTotal).x;
                }
            }


            //ice Damage
            if (newUserAttack == null || !newUserAttack.isCast)
            {
                // Non-cast ice defaults to a duration of 3 and is only ever lengthened by the user
                // attack's ice duration, never shortened.
                iceDamAdded = new Vector3(0f, 3f, 0f);
                iceDamAdded.x = Random.Range(attack[(int)AI.attackMode].damIce, attack[(int)AI.attackMode].damIceMax);
                iceDamAdded.x += GetDamageByType(userAttackDamageList, eDamageType.ice).x;
                if (newUserAttack != null && newUserAttack.damageIceFromPhys > 0f)
                {
                    iceDamAdded.x += physDamReceived * newUserAttack.damageIceFromPhys;
                    if (newUserAttack.damageIceDuration > iceDamAdded.y)
                    {
                        iceDamAdded.y = newUserAttack.damageIceDuration;
                    }
                }
                if (newUserAttack != null && newUserAttack.addIceDam > 0f)
                {
                    iceDamAdded.x += newUserAttack.addIceDam;
                }
            }
            else if (newUserAttack != null && newUserAttack.isCast)
            {
                if (newUserAttack.addIceDam > 0f)
                {
                    iceDamAdded.x += newUserAttack.addIceDam;
                }
                if (newUserAttack.damageIceFromPhys > 0f)
                {
                    iceDamAdded.x += cast.force * newUserAttack.damageIceFromPhys;
                }

                if (iceDamAdded.x > 0f)
                {
                    iceDamAdded.x += Random.Range(getComp(component, eCompType.iceTotal).x, getComp(component, eCompType.iceTotal).y);
                    // Cast ice takes the user attack's duration only when it is longer than the
                    // current one.
                    if (newUserAttack.damageIceDuration > iceDamAdded.y)
                    {
                        iceDamAdded.y = newUserAttack.damageIceDuration;
                    }
                }
            }


            //poison Damage
            if (newUserAttack == null || !newUserAttack.isCast)
            {
                // Non-cast poison starts from the user attack's poison vector: x is the amount, y
                // the duration and z the infectOther value. Duration and infection are only raised
                // by the conversion.
                poisDamAdded = GetDamageByType(userAttackDamageList, eDamageType.poison);
                poisDamAdded.x += attack[(int)AI.attackMode].damPoison;
                if (newUserAttack != null && newUserAttack.damagePoisonFromPhys > 0f)
                {
                    poisDamAdded.x += physDamReceived * newUserAttack.damagePoisonFromPhys;
                    if (newUserAttack.damagePoisonDuration > poisDamAdded.y)
                    {
                        poisDamAdded.y = newUserAttack.damagePoisonDuration;
                    }
                    if (newUserAttack.infectOther > poisDamAdded.z)
                    {
                        poisDamAdded.z = newUserAttack.infectOther;
                    }
                }
                if (newUserAttack != null && newUserAttack.addPoisonDam > 0f)
                {
                    poisDamAdded.x += newUserAttack.addPoisonDam;
                }
            }
            else if (newUserAttack != null && newUserAttack.isCast)
            {
                if (newUserAttack.addPoisonDam > 0f)
                {
                    poisDamAdded.x += newUserAttack.addPoisonDam;
                }
                if (newUserAttack.damagePoisonFromPhys > 0f)
                {
                    poisDamAdded.x += cast.force * newUserAttack.damagePoisonFromPhys;
                }

                if (poisDamAdded.x > 0f)
                {
                    poisDamAdded.x += getComp(component, eCompType.poisonTotal).x;
                    // Cast poison uses addPoisonDamDuration for its duration, whereas non-cast
                    // poison uses damagePoisonDuration.
                    if (newUserAttack.addPoisonDamDuration > poisDamAdded.y)
                    {
                        poisDamAdded.y = newUserAttack.addPoisonDamDuration;
                    }
                }
            }


            //lightning Damage
            if (newUserAttack == null || !newUserAttack.isCast)
            {
                // Non-cast lightning also defaults to a duration of 3. A lightning hit later adds
                // 5 to the stun chance.
                lightningDamAdded = new Vector3(0f, 3f, 0f);
                lightningDamAdded.x= Random.Range(attack[(int)AI.attackMode].damLightning, attack[(int)AI.attackMode].damLightningMax);
                lightningDamAdded.x += GetDamageByType(userAttackDamageList, eDamageType.lightning).x;
                if (newUserAttack != null && newUserAttack.damageLightningFromPhys > 0f)
                {
                    lightningDamAdded.x += physDamReceived * newUserAttack.damageLightningFromPhys;
                    if (newUserAttack.damageLightningDuration > lightningDamAdded.y)
                    {
                        lightningDamAdded.y = newUserAttack.damageLightningDuration;
                    }
                }
                if (newUserAttack != null && newUserAttack.addLightningDam > 0f)
                {
                    lightningDamAdded.x += newUserAttack.addLightningDam;
                }
            }
            else if (newUserAttack != null && newUserAttack.isCast)
            {
                if (newUserAttack.addLightningDam > 0f)
                {
                    lightningDamAdded.x += newUserAttack.addLightningDam;
                }
                if (newUserAttack.damageLightningFromPhys > 0f)
                {
                    lightningDamAdded.x += cast.force * newUserAttack.damageLightningFromPhys;
                }

                if (lightningDamAdded.x > 0f)
                {
                    // For casts, the lightningTotal component's y is added and then a value is
                    // rolled from 1 up to the total. Example: 10 plus 20 gives a roll between 1
                    // and 30.
                    lightningDamAdded.x += getComp(component, eCompType.lightningTotal).y;
                    lightningDamAdded.x = Random.Range(1f, lightningDamAdded.x);
                    if (newUserAttack.damageLightningDuration > lightningDamAdded.y)
                    {
                        lightningDamAdded.y = newUserAttack.damageLightningDuration;
                    }
                }
            }


            //bleeding Damage
            bleedingDamAdded.x = GetDamageByType(userAttackDamageList, eDamageType.bleeding).x;
            // The bleed chance is a percentage per hit, and bleedingStrength turns a percentage of
            // physical damage into bleeding. Example: 40 physical at strength 25 adds 10.
            if (Random.value < attack[(int)AI.attackMode].chanceBleeding / 100f)
            {
                bleedingDamAdded.x += physDamReceived * init.bleedingStrength / 100f;
            }
            bleedingDamAdded.y = GetDamageByType(userAttackDamageList, eDamageType.bleeding).y;
            if (newUserAttack != null && newUserAttack.damageBleedingFromPhys > 0f)
            {
                bleedingDamAdded.x += physDamReceived * newUserAttack.damageBleedingFromPhys;
                if (newUserAttack.damageBleedingDuration > 0f)
                {
                    bleedingDamAdded.y = newUserAttack.damageBleedingDuration;
                }
                if (newUserAttack.spendLife)
                {
                    // spendLife is applied to the target right here, before the block and miss
                    // checks, so it still lands when the hit is blocked or missed.
                    enemyToAttack.AddModOverTime(eEnemyMod.spendLife, bleedingDamAdded.x, bleedingDamAdded.y);
                }
            }

            // Physical damage is removed only after every conversion has read it, so the converted
            // elemental damage keeps its full value.
            if (newUserAttack != null && newUserAttack.removePhysDamage)
            {
                physDamReceived = 0f;
            }
        }


        //implement damage
        List<DamageClass> damageReceived = new List<DamageClass>();

        // A block stops fire, physical and bleeding damage. A miss stops only physical and
        // bleeding damage and zeroes stun and knockback, so fire still lands on a miss.
        if (!didBlock)
        {
            //direct
            if (fireDamReceived > 0f)
            {
                damageReceived.Add(new DamageClass(eDamageType.fire, fireDamReceived, 0f, 0f, 0f));
            }
            if (!isMiss)
            {
                if (physDamReceived > 0f)
                {
                    damageReceived.Add(new DamageClass(eDamageType.physic, physDamReceived, 0f, 0f, 0f));
                }
                
                if (bleedingDamAdded.x > 0f)
                {
                    damageReceived.Add(new DamageClass(eDamageType.bleeding, bleedingDamAdded.x, bleedingDamAdded.y, 0f, 0f));
                }
            }
            else
            {
                hitStunMod = 0f;
                hitKnockBackMod = 0f;
            }

        }
        // Poison, ice, lightning and magic damage are added whatever the result of the block and
        // miss checks.
        if (poisDamAdded.x > 0f)
        {
            damageReceived.Add(new DamageClass(eDamageType.poison, poisDamAdded.x, poisDamAdded.y, poisDamAdded.z, 0f));
        }
        if (iceDamAdded.x > 0f)
        {
            damageReceived.Add(new DamageClass(eDamageType.ice, iceDamAdded.x, iceDamAdded.y, 0f, 0f));
        }
        if (lightningDamAdded.x > 0f)
        {
            damageReceived.Add(new DamageClass(eDamageType.lightning, lightningDamAdded.x, lightningDamAdded.y, 0f, 0f));
            hitStunMod += 5f;
        }
        if (magicDamAdded > 0f)
        {
            damageReceived.Add(new DamageClass(eDamageType.magic, magicDamAdded, 0f, 0f, 0f));
        }


        // Only when no damage of any type survives does the else branch show block or miss
        // feedback. Any elemental damage therefore hides those messages.
        if (damageReceived.Count > 0)
        {
            //second implement for multi attack
            //should only effect attack types
            List<DamageClass> damageReceived2 = new List<DamageClass>();
            float secondDamageMod = 1f;
            // Targets after the first take each damage entry scaled by secondDamageMod, but only
            // when it is below 1. Example: 0.5 turns a 40 fire entry into 20.
            if (newUserAttack != null && newUserAttack.secondDamageMod < 1f)
            {
                secondDamageMod = newUserAttack.secondDamageMod;
            }

            foreach (DamageClass d in damageReceived)
            {
                damageReceived2.Add(new DamageClass(d.type, d.scale * secondDamageMod, d.duration, d.infectOther, 0f));
            }

            //attack main and ri
            List<Enemy_Control> listEnemiesToAttack = new List<Enemy_Control>();
            listEnemiesToAttack.Add(enemyToAttack);
            float additionalFrozenChance = 0f;
            if (newUserAttack != null)
            {

                // The frozen chance is read here but is passed only to the main target in the loop
                // below.
                additionalFrozenChance = newUserAttack.frozenChance;
                if (newUserAttack.particleImpactAttack != null)
                {

                    if (newUserAttack.particleImpactOnPlayer)
                    {
                        // Impact particles are destroyed after 1 second. They appear either at the
                        // player or at the centre of the target's capsule.
                        Destroy(Instantiate(newUserAttack.particleImpactAttack, transform.position, transform.rotation), 1f);
                    }
                    else
                    {
                        Destroy(Instantiate(newUserAttack.particleImpactAttack, enemyToAttack.transform.position + enemyToAttack.GetComponent<CapsuleCollider>().center, Quaternion.identity), 1f);
                    }
                }
                if (newUserAttack.soundFXImpactAttack != null)
                {
                    // The impact clip is written into the first clip slot of the skill sound
                    // before that sound is played.
                    soundClip[(int)ePlayerSoundType.skill].clip[0] = newUserAttack.soundFXImpactAttack;
                    sfxPlay(ePlayerSoundType.skill);
                }
                if (newUserAttack.range > 0)
                {
                    // In full-screen mode the splash range is measured from the main target's
                    // position; the main target itself is skipped so it is not hit twice.
                    if (newUserAttack.posType == eAttackEffectPosType.fullScreen)
                    {
                        for (int i = 0; i < remote.spawnControl.enemies[(int)eEnemyList.active].Count; i++)
                        {
                            if (remote.spawnControl.enemies[(int)eEnemyList.active][i] == enemyToAttack) continue;
                            if (Vector3.Distance(enemyToAttack.transform.position, remote.spawnControl.enemies[(int)eEnemyList.active][i].transform.position) <= newUserAttack.range)
                            {
                                // Ice bolt slows nearby enemies instead of damaging them: attack
                                // speed -50 and speed -0.5, each over 3 seconds.
                                if (newUserAttack.activeSkill == ePlayerSkillType.iceBolt)
                                {
                                    //ice bolt calm other enemies
                                    remote.spawnControl.enemies[(int)eEnemyList.active][i].AddModOverTime(eEnemyMod.attackSpeed, -50f, 3f);
                                    remote.spawnControl.enemies[(int)eEnemyList.active][i].AddModOverTime(eEnemyMod.speed, -0.5f, 3f);
                                }
                                else
                                {
                                    listEnemiesToAttack.Add(remote.spawnControl.enemies[(int)eEnemyList.active][i]);
                                }
                            }
                        }
                    }
                    else if (newUserAttack.posType == eAttackEffectPosType.onPlayerPos)
                    {

                        // In the player-position mode the range is measured from the player, and
                        // enemies must also be within the frustum angle. A frustum of 0 means
                        // there is no angle limit.
                        for (int i = 0; i < remote.spawnControl.enemies[(int)eEnemyList.active].Count; i++)
                        {
                            if (remote.spawnControl.enemies[(int)eEnemyList.active][i] == enemyToAttack) continue;
                            if (remote.spawnControl.enemies[(int)eEnemyList.active][i].distanceToPlayer <= newUserAttack.range)
                            {
                                if (newUserAttack.frustum == 0f || remote.spawnControl.enemies[(int)eEnemyList.active][i].angleToPlayer <= newUserAttack.frustum)
                                    listEnemiesToAttack.Add(remote.spawnControl.enemies[(int)eEnemyList.active][i]);
                            }
                        }
                    }
                }
            }
            Vector2 damageDealt = new Vector2(0f, 0f);
            // Every listed target is processed in turn. The booster push, the self damage from
            // getDamage and the potion refill all repeat for each target hit.
            for (int i = 0; i < listEnemiesToAttack.Count; i++)
            {
                if (i == 0)
                {
                    // The main target alone gets the extra frozen chance. damageDealt.y is used
                    // below as the amount for life drain and leech.
                    damageDealt = listEnemiesToAttack[i].AttackFromPlayer(this, damageReceived, hitStunMod, hitKnockBackMod, critHappened, additionalFrozenChance);
                }
                else
                {
                    damageDealt = listEnemiesToAttack[i].AttackFromPlayer(this, damageReceived2, hitStunMod, hitKnockBackMod, critHappened);
                }

                if (newUserAttack != null)
                {
                    if (newUserAttack.chargeAttackBooster)
                    {
                        remote.gameControl.PushSkillBoost(eEnemyQualityType.normal);
                    }
                    if (newUserAttack.getDamage > 0)
                    {
                        // getDamage is a fraction of the player's maximum life, applied to the
                        // player as physical damage.
                        ApplyDamage2Life(new DamageClass(eDamageType.physic, lifeMax * newUserAttack.getDamage, 0f, 0f, 0f));
                    }
                }


                if (potionRefillPerHit > 0 && potion.lifeMax > 0 && potion.life < potion.lifeMax)
                {
                    // Example: potion at 95 of 100 with a refill of 10 is capped back to 100.
                    potion.life += potionRefillPerHit;
                    if (potion.life > potion.lifeMax)
                    {
                        potion.life = potion.lifeMax;
                    }

                    updatePotionBar();
                }

                // damageDealt.y is what the target returned from AttackFromPlayer. Life drain
                // multiplies it directly, while lifeLeech is a percentage applied in DrainLife.
                if (damageDealt.y > 0f)
                {
                    if (newUserAttack != null && newUserAttack.lifeDrain > 0)
                    {
                        life += damageDealt.y * newUserAttack.lifeDrain;
                        if (life > lifeMax) life = lifeMax;
                        UpdateDeathScreen();
                    }

                    if (attack[(int)AI.attackMode].lifeLeech > 0f)
                    {
                        DrainLife(damageDealt.y);
                    }
                }
                // Hit sounds play only for non-cast attacks. The main target gets a crit or impact
                // sound, and the second target picks a multi-hit sound by weapon; later targets
                // add no sound.
                if (newUserAttack == null || !newUserAttack.isCast)
                {
                    if (i == 0)
                    {
                        if (critHappened)
                        {
                            sfxPlay(ePlayerSoundType.crit);
                        }
                        else
                        {
                            sfxPlay(ePlayerSoundType.impact);
                        }
                    }
                    else if (i == 1)
                    {
                        if (AI.attackMode == eAttackMode.ranged)
                        {
                            sfxPlay(ePlayerSoundType.multiArrow);
                        }
                        else
                        {
                            switch (attEquip[(int)eAttackTypes.melee].weaponType)
                            {
                                case eWeaponType.mace:
                                    sfxPlay(ePlayerSoundType.multiBlunt);
                                    break;
                                case eWeaponType.spear:
                                    sfxPlay(ePlayerSoundType.multiStab);
                                    break;
                                case eWeaponType.sword:
                                case eWeaponType.staff:
                                    sfxPlay(ePlayerSoundType.multiBlade);
                                    break;
                                default:
                                    if (attEquip[(int)eAttackTypes.melee].weaponType == default(eWeaponType))
                                    {
                                        sfxPlay(ePlayerSoundType.multiBlade);
                                    }
                                    break;
                            }
                        }
                    }

                }

            }
            // CheckReaction runs once after all targets have been processed.
            CheckReaction();

        }
        else
        {
            //out of the listEnemies fOR
            //blocking
            //for main enemy only
            if (didBlock)
            {
                sfxPlay(ePlayerSoundType.block);
                // The block message is shown at the enemy and the miss message at the player.
                // Their damage types and amounts of 0 only carry the message, not real damage.
                DamageClass blockDamageShowOutput = new DamageClass(eDamageType.bleeding, 0f, 0f, 0f, 0f);
                remote.gameControl.InitDamageMessage(enemyToAttack.transform.position, blockDamageShowOutput, false, false, true);
            }
            if (isMiss)
            {
                //dodged
                DamageClass missedDamageShowOutput = new DamageClass(eDamageType.fire, 0f, 0f, 0f, 0f);
                remote.gameControl.InitDamageMessage(transform.position, missedDamageShowOutput, false, true, false);
            }
        }
    }


    public void UpdateLifeBar()
    {
        // The offset maps full life to 0 and empty life to 0.5. Example: 50 of 100 life gives 0.5
        // - 0.25 = 0.25.
        lifeMat.SetFloat("_vOffset", 0.5f - life / lifeMax / 2f); //center to wide
        lifeMat.SetColor("_Color", lifebarColor);
    }

    private void potionRegeneration(float amount)
    {
        if (potion.lifeMax > 0)
        {
            // Regeneration is lifeMax * lifeReg / 10, scaled by amount. Example: lifeMax 100,
            // lifeReg 2 and amount 0.5 add 10, capped at the maximum.
            potion.life += (potion.lifeMax * potion.lifeReg / 10) * amount;
            if (potion.life > potion.lifeMax)
            {
                potion.life = potion.lifeMax;
            }

            updatePotionBar();
        }
    }

    public void UpdateDeathScreen()
    {
        // The overlay only appears below 25% life, and its strength grows as life falls. Example:
        // 20 of 100 life sets _life to 0.8.
        if (life / lifeMax < 0.25f)
        {
            deathScreen.enabled = true;
            deathScreen.material.SetFloat("_life", 1f - life / lifeMax);
        }
        else
        {
            deathScreen.enabled = false;
        }
    }

    public void DrinkPotion(bool fullPotion = false)
    {
        // A drink needs at least one full pull in the potion. Example: lifeMax 90 and pullSize 3
        // need 30, and a partial drink heals 30.
        if (potion.life >= potion.lifeMax / potion.pullSize)
        {
            remote.gameControl.SfxPlay(eUIsoundType.potionDrink);

            if (fullPotion)
            {
                // A full drink moves all stored potion life into the player's life, with any
                // excess over lifeMax lost to the cap below.
                life += potion.life;
                potion.life = 0f;
            }
            else
            {
                life += potion.lifeMax / potion.pullSize;
                // The small added denominator removes slightly less than a pull. Example: 90 /
                // 3.001 is about 29.99, and the result is clamped at 0 below.
                potion.life -= potion.lifeMax / (potion.pullSize + 0.001f); //show empty
            }

            if (life > lifeMax)
            {
                life = lifeMax;
            }
            if (potion.life < 0f)
            {
                potion.life = 0f;
            }

            updatePotionBar();
            UpdateDeathScreen();
        }
    }

    private void LifeRegeneration()
    {
        // Regeneration ticks at most once per lifeRegInterval. The amounts are scaled by the
        // interval, so the rates are per second.
        if (Time.time - lifeRegIntervalLastTime > lifeRegInterval)
        {
            lifeRegIntervalLastTime = Time.time;

            //potion refill
            if (potion.autoRefill > 0 && potion.lifeMax > 1 && potion.life < potion.lifeMax)
            {
                // Example: autoRefill 5 with an interval of 0.5 refills 2.5 per tick, capped at
                // lifeMax.
                potion.life += potion.autoRefill * lifeRegInterval;
                if (potion.life > potion.lifeMax)
                {
                    potion.life = potion.lifeMax;
                }

                updatePotionBar();
            }

            if (lifeReg != 0)
            {
                //no negative below 20%
                if (lifeReg < 0 && life < lifeMax * 0.2f)
                {
                    return;
                }
                life += lifeReg * lifeRegInterval;
                if (life > lifeMax)
                {
                    life = lifeMax;
                }
                UpdateDeathScreen();

                // Auto-heal drinks the whole potion once life falls below the autoHealPercent
                // fraction; DrinkPotion still requires a full pull to be stored.
                if (AI.autoHealActive && life < lifeMax * AI.autoHealPercent)
                {
                    DrinkPotion(true);
                }
            }
        }
    }
    private void DrainLife(float dam)
    {
        // lifeLeech is a percentage of the damage dealt. Example: 40 damage with 10 leech heals 4,
        // capped at lifeMax.
        life += dam * attack[(int)AI.attackMode].lifeLeech / 100f;
        if (life > lifeMax) life = lifeMax;
        UpdateDeathScreen();
    }

    private void EnableBodyFX(eDamageType type)
    {
    }


    private void DisableBodyFX(eDamageType type)
    {
    }

    //sfx
    public void sfxPlay(ePlayerSoundType soundType, bool checkReady = false)
    {
        // Each sound type maps to a speaker. With checkReady, a sound is skipped rather than
        // cutting off whatever that speaker is playing.
        int index = (int)(soundClip[(int)soundType].speakerType);
        if (checkReady && soundPlayer[index].speaker.isPlaying)
        {
            return;
        }

        // Random.Range with integers excludes the upper bound, so any clip in the array can be
        // chosen.
        soundPlayer[index].speaker.clip = soundClip[(int)soundType].clip[Random.Range(0, soundClip[(int)soundType].clip.Length)];
        soundPlayer[index].speaker.Play();

    }
    public void sfxStop(ePlayerSoundType soundType)
    {
        // Stops whatever is playing on the speaker assigned to this sound type, even if it is a
        // different sound.
        int index = (int)(soundClip[(int)soundType].speakerType);
        if (soundPlayer[index].speaker.isPlaying)
        {
            soundPlayer[index].speaker.Stop();
        }
    }

    public void AdjustAutoTargeting(eTargetingWeight newDirection, eTargetingWeight newDistance = eTargetingWeight.min)
    {
        // The weights are looked up from tables indexed by the targeting enums. Distance defaults
        // to the min entry.
        weightDirection = targetWeightDirection[(int)newDirection];
        weightDistance = targetWeightDistance[(int)newDistance];
    }


    public Enemy_Control ChooseAttacker()
    {
        Enemy_Control nextEnemyTarget = null;

        // With no fighting enemies the result is null, and the target display is still given that
        // null.
        if (remote.spawnControl.enemies[(int)eEnemySpawnType.fighting].Count > 0)
        {
            // A preset next target is kept only while it is still in the fighting list.
            if (AI.haveNextTargetEnemy && remote.spawnControl.enemies[(int)eEnemySpawnType.fighting].Contains(AI.nextTargetEnemy))
            {
                nextEnemyTarget = AI.nextTargetEnemy;
            }
            else
            {
                //kill close low life enemies first
                List<Enemy_Control> enemyOrigList = new List<Enemy_Control>();
                foreach (Enemy_Control en in remote.spawnControl.enemies[(int)eEnemySpawnType.fighting])
                {
                    // The first choice is the fighting enemy inside melee range that comes first
                    // after sortAiLowLife orders the list.
                    if (en.distanceToPlayer <= AI.meleeRange)
                    {
                        enemyOrigList.Add(en);
                    }
                }
                if (enemyOrigList.Count > 0)
                {
                    sortAiLowLife(enemyOrigList);
                    nextEnemyTarget = enemyOrigList[0];
                }

                if (nextEnemyTarget == null)
                {
                    enemyOrigList.Clear();
                    //distant enemy who target player
                    if (remote.spawnControl.enemies[(int)eEnemySpawnType.hunting].Count > 0)
                    {
                        foreach (Enemy_Control en in remote.spawnControl.enemies[(int)eEnemySpawnType.hunting])
                        {
                            // Hunting enemies are considered only if they have line of sight to
                            // the player and are on screen.
                            if (en.AI.lineOfSightToPlayer && en.AI.isOnScreen)
                            {
                                enemyOrigList.Add(en);
                            }
                        }
                        if (enemyOrigList.Count > 0)
                        {
                            sortAiWeight(enemyOrigList);
                            sortAiWeight(remote.spawnControl.enemies[(int)eEnemySpawnType.fighting]);

                            // After sortAiWeight has ordered both lists, their first entries are
                            // compared. The hunting enemy wins only with a strictly lower
                            // sortWeight, so ties go to the fighting enemy.
                            if (enemyOrigList[0].sortWeight < remote.spawnControl.enemies[(int)eEnemySpawnType.fighting][0].sortWeight)
                            {
                                nextEnemyTarget = enemyOrigList[0];
                            }
                            else
                            {
                                nextEnemyTarget = remote.spawnControl.enemies[(int)eEnemySpawnType.fighting][0];
                            }
                        }
                    }
                }

                if (nextEnemyTarget == null)
                {
                    // The fallback is the first entry of the fighting list, which is non-empty in
                    // this branch.
                    nextEnemyTarget = remote.spawnControl.enemies[(int)eEnemySpawnType.fighting][0];
                }
            }
        }

        remote.targetControl.InitEnemyInfo(nextEnemyTarget);

        if (nextEnemyTarget != null)
        {
            nextEnemyTarget.Select(true);
        }

        return nextEnemyTarget;
    }

    public Vector2Int GetGrenadeTarget(Vector3 posGoal, float maxDistance = 6f)
    {
        // Throws from the player's own position.
        return GetGrenadeTarget(posGoal, transform.position, maxDistance);
    }
    public Vector2Int GetGrenadeTarget(Vector3 posGoal, Vector3 posStart, float maxDistance = 6f)
    {
        //max distance
        if (Vector3.Distance(posStart, posGoal) > maxDistance)
        {
            // An over-long throw is pulled back along the same direction. Example: from the origin
            // toward (10,0,0) with a maximum of 6 lands at (6,0,0).
            posGoal = posStart + (posGoal - posStart).normalized * maxDistance;
        }


        RaycastHit hit;
        int layerMaskEnvCollider = (1 << 9);//check for walls
        // The goal is adjusted when its height check is below -50 or when a line from the start
        // crosses the layer 9 colliders.
        if (Dungeon_Control.GetHeightCheck(posGoal) < -50f || Physics.Linecast(posStart, posGoal, out hit, layerMaskEnvCollider))
        {
            // The direction is flattened to the ground plane, so stepping back moves only across
            // tiles, not in height.
            Vector3 dir = ((new Vector3(posGoal.x, 0f, posGoal.z) - new Vector3(posStart.x, 0f, posStart.z))).normalized;
            //search for valid position away from a wall
            float dis = Vector2Int.Distance(Dungeon_Control.Pos2Tile(posStart), Dungeon_Control.Pos2Tile(posGoal));
            // The goal steps back one unit toward the start, at most as many times as the tile
            // distance, and stops at the first empty tile with a valid height.
            for (int i = 0; i < dis; i ++)
            {
                posGoal = posGoal - dir;
                if (remote.dungeonControl.TileIsEmpty(Dungeon_Control.Pos2Tile(posGoal)) &&
                    Dungeon_Control.GetHeightCheck(posGoal) > -50f)
                {
                    break;
                }

            }
            
        }



        //height check
        if (Dungeon_Control.GetHeight(posGoal) < -50f)
        {
            // If the height is still below -50, the grenade lands at the start position.
            posGoal = posStart;
        }
        return Dungeon_Control.Pos2Tile(posGoal);
    }

    private eAttackMode GetAttackMode(Enemy_Control enemy = null)
    {
        eAttackMode mode = eAttackMode.melee;
        // Without an enemy, the mode depends only on equipment: ranged first, then melee, then
        // fists.
        if (enemy == null)
        {
            //only default
            if (attEquip[(int)eAttackTypes.ranged].weapon)
            {
                mode = eAttackMode.ranged;
            }
            else if (attEquip[(int)eAttackTypes.melee].weapon)
            {
                mode = eAttackMode.melee;
            }
            else
            {
                mode = eAttackMode.fist;
            }
        }
        else
        {
            //only default
            if (attEquip[(int)eAttackTypes.ranged].weapon)
            {
                // With a ranged weapon, the choice is ranged when autofightStyle is 0 or when the
                // distance times (1 - autofightStyle) exceeds melee range. Example: melee range 2
                // and style 0.5 pick ranged at distance 6 (6 > 5) and melee at distance 3 (3 <
                // 3.5).
                if (AI.autofightStyle == 0f || enemy.distanceToPlayer > AI.meleeRange + (enemy.distanceToPlayer * AI.autofightStyle))
                {
                    mode = eAttackMode.ranged;
                }
                else if (attEquip[(int)eAttackTypes.melee].weapon)
                {
                    mode = eAttackMode.melee;
                }
                else
                {
                    mode = eAttackMode.fist;
                }
            }
            else if (attEquip[(int)eAttackTypes.melee].weapon)
            {
                mode = eAttackMode.melee;
            }
            else
            {
                mode = eAttackMode.fist;
            }
        }

        return mode;
    }
}
