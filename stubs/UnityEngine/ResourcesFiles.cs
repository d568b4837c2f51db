// Stand-in for the Unity engine: assets that Resources.Load reads from the output's Resources folder (text, textures, sounds).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
  public class TextAsset : Object
  {
    public byte[] bytes { get; internal set; }
    public string text { get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); } }
  }

  public class Texture : Object
  {
    public int width { get; protected set; }
    public int height { get; protected set; }
  }

  public class Texture2D : Texture
  {
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
  }

  internal static class ResourceFiles
  {
    static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

    // The file Resources/<path>.<ext> whose asset type fits `type`, loaded once; null when there is none.
    internal static Object Load(string path, Type type)
    {
      string root = Path.Combine(AppContext.BaseDirectory, "Resources");
      foreach (string ext in new[] { ".xml", ".txt", ".png", ".wav" })
      {
        Type made = ext == ".png" ? typeof(Texture2D) : ext == ".wav" ? typeof(AudioClip) : typeof(TextAsset);
        string file = Path.Combine(root, path + ext);
        if (!type.IsAssignableFrom(made) || !File.Exists(file)) continue;
        Object asset;
        if (!_cache.TryGetValue(file, out asset))
        {
          byte[] b = File.ReadAllBytes(file);
          string name = Path.GetFileNameWithoutExtension(file);
          if (ext == ".png")
          {
            bool png = b.Length >= 24 && b[12] == 'I' && b[13] == 'H' && b[14] == 'D' && b[15] == 'R';
            // Only the size is read from the PNG header and no pixels are kept, and a file without
            // IHDR at that offset gives a 1 by 1 texture; Unity imports the image itself.
            asset = png ? new Texture2D(BigEndian(b, 16), BigEndian(b, 20)) : new Texture2D(1, 1);
          }
          else if (ext == ".wav")
          {
            int channels, frequency;
            float[] data = Wav.Read(b, out channels, out frequency);
            var clip = AudioClip.Create(name, data.Length / channels, channels, frequency, false, false);
            clip.SetData(data, 0);
            asset = clip;
          }
          else asset = new TextAsset { bytes = b };
          asset.name = name;
          _cache[file] = asset;
        }
        return asset;
      }
      return null;
    }

    static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }
  }
}
