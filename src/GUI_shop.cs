using UnityEngine;

/// <summary>
/// The shop screen; while it is open the HUD takes no taps.
/// </summary>
public class GUI_shop : MonoBehaviour
{
    public bool guiActive;
}
