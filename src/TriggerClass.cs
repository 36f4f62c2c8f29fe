using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tappable world object (shrine, breakable, hellgate...) whose type decides what using it does.
/// </summary>
public class TriggerClass : MonoBehaviour
{
    public eTriggerType type;
}
