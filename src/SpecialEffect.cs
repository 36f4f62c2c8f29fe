using UnityEngine;

/// <summary>
/// An effect shown on an enemy's death.
/// </summary>
public class SpecialEffect : MonoBehaviour
{
    public void StartEffect()
    {
        GetComponent<ParticleSystem>().Play();
    }
}
