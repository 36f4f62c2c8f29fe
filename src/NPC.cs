using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A non-player character the player can walk to.
/// </summary>
public class NPC : MonoBehaviour
{
}
