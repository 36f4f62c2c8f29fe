/// <summary>
/// One part of a hit: its damage type, amount (scale), how long it lasts for damage over time,
/// and the chance in percent to infect others.
/// </summary>
[System.Serializable]
public class DamageClass
{
    public eDamageType type;
    public float scale;
    public float duration;
    public float infectOther;
    public float x;

    public DamageClass(eDamageType type, float scale, float duration, float infectOther, float x)
    {
        this.type = type;
        this.scale = scale;
        this.duration = duration;
        this.infectOther = infectOther;
        this.x = x;
    }
}
