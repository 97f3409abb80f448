using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds named art and sound filled in by a view, and registers them on Awake so that any code
/// finds them by name. A later carrier's asset replaces an earlier one of the same name.
/// </summary>
public class ResourceCarrier : MonoBehaviour
{
    public List<Sprite> sprites = new List<Sprite>();
    public List<AudioClip> audioClips = new List<AudioClip>();
    public List<Texture> textures = new List<Texture>();
    public List<Font> fonts = new List<Font>();

    private static Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
    private static Dictionary<string, AudioClip> _audioClips = new Dictionary<string, AudioClip>();
    private static Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
    private static Dictionary<string, Font> _fonts = new Dictionary<string, Font>();

    void Awake()
    {
        Register(sprites, _sprites);
        Register(audioClips, _audioClips);
        Register(textures, _textures);
        Register(fonts, _fonts);
    }

    private static void Register<T>(List<T> assets, Dictionary<string, T> registry) where T : Object
    {
        foreach (T asset in assets)
        {
            if (asset != null)
            {
                registry[asset.name] = asset;
            }
        }
    }

    private static T Find<T>(Dictionary<string, T> registry, string name) where T : Object
    {
        T asset;
        return name != null && registry.TryGetValue(name, out asset) ? asset : null;
    }

    public static Sprite GetSpriteByName(string name)
    {
        return Find(_sprites, name);
    }

    public static AudioClip GetAudioClipByName(string name)
    {
        return Find(_audioClips, name);
    }

    public static Texture GetTextureByName(string name)
    {
        return Find(_textures, name);
    }

    public static Font GetFontByName(string name)
    {
        return Find(_fonts, name);
    }
}
