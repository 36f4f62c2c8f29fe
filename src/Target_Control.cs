using UnityEngine;

/// <summary>
/// The HUD panel that shows the player's current target.
/// </summary>
public class Target_Control : MonoBehaviour
{
    public Enemy_Control enemy;

    public void InitEnemyInfo(Enemy_Control newEnemy)
    {
        enemy = newEnemy;
    }
}
