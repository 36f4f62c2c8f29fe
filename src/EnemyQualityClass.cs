/*
 * Holds one quality tier's look (an outline colour, plus an effect shader with its colour and
 * strength), its stat scales and a list of per-state multipliers; being serializable, Unity can
 * store and show its values.
 */
using UnityEngine;

/// <summary>
/// How a quality (normal, champion, rare, unique) scales and marks an enemy.
/// </summary>
[System.Serializable]
public class EnemyQualityClass
{
    [System.Serializable]
    public class StateMultiplier
    {
        public eEnemyState state;
        public float multiplier;
    }

    public Color outlineColor;
    public Shader fxShader;
    public Color fxColor;
    public float fxStrength;

    /// <summary>
    /// Most stat fields start at 1, the neutral value for a scale; the ones without an initializer
    /// start at 0.
    /// </summary>
    public float experience = 1f;
    public float life = 1f;
    public float regeneration;
    public float rushSpeed = 1f;
    public float damage = 1f;
    public float chanceToCrit;
    public float attackRating = 1f;
    public float attackSpeed = 1f;
    public float attackRate = 1f;
    public float defenseRating = 1f;
    public float chanceToBlock;
    public float resurrectAbilityAdd;
    public float spotRange = 1f;
    public float chanceToSpot = 1f;
    public float agroRange = 1f;
    public float agroDuration = 1f;
    public float rushRange = 1f;
    public float alertChance = 1f;

    public StateMultiplier[] enemyState;
}
