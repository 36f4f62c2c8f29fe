using UnityEngine;

/// <summary>
/// The five skill buttons, each holding the UserAttack of its slot.
/// </summary>
public class Skillbutton_Control : MonoBehaviour
{
    public UserAttack[] skill = new UserAttack[5];

    /// <summary>
    /// Queues the slot's skill on the player unless one is queued already; it is called every
    /// frame while the button is held, so a held button casts again once the last cast is done.
    /// </summary>
    public void InitSkillStart(int slot)
    {
        Player_Control playerControl = InstanceFinder.Find<Player_Control>();
        if (skill[slot] != null && playerControl.userAttackList.Count == 0)
        {
            playerControl.userAttackList.Add(skill[slot]);
        }
    }
}
