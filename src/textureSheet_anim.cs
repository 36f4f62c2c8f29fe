using UnityEngine;

/// <summary>
/// Plays a texture sheet on the object's material, one frame every 1/fps seconds.
/// </summary>
public class textureSheet_anim : MonoBehaviour
{
    public int frames;
    public float fps;
    private float startTime;

    public void Initialize()
    {
        startTime = Time.time;
        GetComponent<Renderer>().material.SetFloat("_Frame", 0f);
    }

    void Update()
    {
        GetComponent<Renderer>().material.SetFloat("_Frame", (int)((Time.time - startTime) * fps) % frames);
    }
}
