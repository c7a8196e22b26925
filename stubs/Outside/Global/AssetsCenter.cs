// Stand-in of the app's AssetsCenter, which maps a UI asset path to the key it is loaded by (the stand-in keeps the path as the key).
public class AssetsCenter
{
    public static AssetsCenter Instance { get; } = new AssetsCenter();

    public string GetAssetsPath(string path)
    {
        return path;
    }
}
