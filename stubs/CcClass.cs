// Stand-in for the ad service: ads are not rebuilt, so this shows nothing.
public static class CcClass
{
    public static void post_show_inter(int placement, long delay)
    {
    }
}
