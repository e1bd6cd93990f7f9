/// <summary>
/// Static global entry point to the single shared Config instance.
/// </summary>
public class vsnconfig
{
    public static Cynotor.Config.Config config = Cynotor.Config.Config.Instance;
}
