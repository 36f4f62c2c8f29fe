using UnityEngine;

/// <summary>
/// The trade screen for the loot.
/// </summary>
public class trade_control : MonoBehaviour
{
    public bool waitMouseUp;
    public bool guiActive;

    public void EnableGUI()
    {
        guiActive = true;
        InstanceFinder.Find<Game_Control>().setGUI(eGuiMode.hud, false);
    }
}
