using UnityEngine;

/// <summary>
/// The inventory screen: the equipped items and their wear.
/// </summary>
public class GUI_Inventory : MonoBehaviour
{
    public bool waitMouseUp;
    // Indexed by eAttackMode.
    public float[] weaponDurability;
    public float armourDurability;

    /// <summary>
    /// Wears the armour and the weapon of the attack mode by the given amounts.
    /// </summary>
    public void UpdateDurability(eAttackMode mode, float armour, float weapon)
    {
        armourDurability = Mathf.Max(0f, armourDurability - armour);
        weaponDurability[(int)mode] = Mathf.Max(0f, weaponDurability[(int)mode] - weapon);
    }
}
