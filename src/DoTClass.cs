/// <summary>
/// A running damage over time on an enemy; damage is per second.
/// </summary>
public class DoTClass
{
    public eDamageType type;
    public float startTime;
    public float duration;
    public float damage;
    public float infectOther;
}
