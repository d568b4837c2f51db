// Stand-in for the Unity engine: PlayerPrefs, kept in playerprefs.txt in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
  public static class PlayerPrefs
  {
    // Values are int, float or string. File lines: "<i|f|s> <escaped key> <escaped value>".
    static Dictionary<string, object> _prefs;

    static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

    static Dictionary<string, object> Prefs
    {
      get
      {
        if (_prefs != null) return _prefs;
        _prefs = new Dictionary<string, object>();
        if (File.Exists(FilePath))
          foreach (string line in File.ReadAllLines(FilePath))
          {
            string[] p = line.Split(' ');
            if (p.Length != 3) continue;
            string key = Uri.UnescapeDataString(p[1]), value = Uri.UnescapeDataString(p[2]);
            if (p[0] == "i") _prefs[key] = int.Parse(value, CultureInfo.InvariantCulture);
            else if (p[0] == "f") _prefs[key] = float.Parse(value, CultureInfo.InvariantCulture);
            else _prefs[key] = value;
          }
        return _prefs;
      }
    }

    // Forgets the loaded values, so the next access reads the file again (EngineLoop.Reset).
    internal static void ResetCache() { _prefs = null; }

    public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
    public static int GetInt(string key, int defaultValue = 0) { object v; return Prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
    public static float GetFloat(string key, float defaultValue = 0f) { object v; return Prefs.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
    public static string GetString(string key, string defaultValue = "") { object v; return Prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
    public static void SetInt(string key, int value) { Prefs[key] = value; }
    public static void SetFloat(string key, float value) { Prefs[key] = value; }
    public static void SetString(string key, string value) { Prefs[key] = value ?? ""; }
    public static void DeleteKey(string key) { Prefs.Remove(key); }
    public static void DeleteAll() { Prefs.Clear(); }

    public static void Save()
    {
      var lines = new List<string>();
      foreach (var kv in Prefs)
      {
        string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
        string value = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
        lines.Add(type + " " + Uri.EscapeDataString(kv.Key) + " " + Uri.EscapeDataString(value));
      }
      File.WriteAllLines(FilePath, lines);
    }
  }
}
