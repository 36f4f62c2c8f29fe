using UnityEngine;

/// <summary>
/// The skill tree screen.
/// </summary>
public class GUI_Skilltree : MonoBehaviour
{
    public bool waitMouseUp;
}
