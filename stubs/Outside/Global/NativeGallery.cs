// Stand-in of the NativeGallery plug-in: the gallery picks nothing; images at a path are read for real.
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission
    {
        Denied,
        Granted,
        ShouldAsk
    }

    public delegate void MediaPickMultipleCallback(string[] paths);

    /// <summary>The files the user picks in the gallery; none picked (null) leaves the gallery closed.</summary>
    public static string[] Picked;

    public static Permission GetImagesFromGallery(MediaPickMultipleCallback callback, string title = "", string mime = "image/*")
    {
        if (Picked == null)
        {
            return Permission.Denied;
        }
        callback?.Invoke(Picked);
        return Permission.Granted;
    }

    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true, bool generateMipmaps = true, bool linearColorSpace = false)
    {
        if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
        {
            return null;
        }
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, generateMipmaps);
        texture.LoadImage(File.ReadAllBytes(imagePath));
        return texture;
    }
}
