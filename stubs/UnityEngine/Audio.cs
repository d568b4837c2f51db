// Stand-in for the Unity engine: AudioClip, AudioSource and Microphone, in real time, with WAV files as speaker and microphone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
  public class AudioClip : Object
  {
    internal float[] _data = new float[0];   // interleaved
    internal Action _beforeRead;              // fills a microphone clip up to now
    public int samples { get; private set; }
    public int channels { get; private set; }
    public int frequency { get; private set; }
    public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
    {
      return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
    }
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency) { return Create(name, lengthSamples, channels, frequency, false, false); }

    public bool GetData(float[] data, int offsetSamples)
    {
      if (_beforeRead != null) _beforeRead();
      int start = offsetSamples * channels;
      if (start < 0 || start > _data.Length) return false;
      Array.Copy(_data, start, data, 0, Math.Min(data.Length, _data.Length - start));
      return true;
    }

    public bool SetData(float[] data, int offsetSamples)
    {
      int start = offsetSamples * channels;
      if (start < 0 || start > _data.Length) return false;
      Array.Copy(data, 0, _data, start, Math.Min(data.Length, _data.Length - start));
      return true;
    }
  }

  // Plays in real time on a stopwatch, not in frames. As in Unity, a delayed sound counts as playing from Play on.
  public class AudioSource : Behaviour
  {
    static readonly Stopwatch _clock = Stopwatch.StartNew();
    static int _speakerCount;
    double _startAt, _pausedAt;   // clock seconds when the clip starts; position when paused
    bool _playing, _paused;
    int _playId;

    public AudioClip clip;
    public float volume = 1f;
    public bool loop;

    static double Now { get { return _clock.Elapsed.TotalSeconds; } }

    double Position { get { return _paused ? _pausedAt : Math.Max(0.0, Now - _startAt); } }

    public bool isPlaying
    {
      get { return _playing && !_paused && clip != null && (loop || Now - _startAt < clip.length); }
    }
    public float time
    {
      get
      {
        if (clip == null || clip.length <= 0f || !(isPlaying || _paused)) return 0f;
        double t = Position;
        return (float)(loop ? t % clip.length : Math.Min(t, clip.length));
      }
    }
    public int timeSamples { get { return clip == null ? 0 : Math.Min((int)(time * clip.frequency), clip.samples); } }

    public void Play() { Play(0UL); }
    public void Play(ulong delay) { PlayDelayed(delay / 44100f); }
    public void PlayDelayed(float delay)
    {
      _startAt = _paused ? Now - _pausedAt : Now + delay;
      _paused = false;
      _playing = clip != null;
      int id = ++_playId;
      if (!_playing) return;
      AudioClip c = clip;
      if (delay <= 0f) Speaker(c, volume);
      else Task.Delay(TimeSpan.FromSeconds(delay))
          .ContinueWith(_ => { if (_playId == id && _playing && !_destroyed) Speaker(c, volume); });
    }
    public void Stop() { _playing = _paused = false; _playId++; }
    public void Pause() { if (isPlaying) { _pausedAt = Position; _paused = true; } }
    public void PlayOneShot(AudioClip oneShot) { if (oneShot != null) Speaker(oneShot, volume); }

    // With UNITY_SPEAKER_DIR set, each clip that starts playing is written there as NNNN_<name>.wav.
    static void Speaker(AudioClip c, float vol)
    {
      // Without UNITY_SPEAKER_DIR nothing comes out at all, whereas Unity sends the clip to the
      // audio device. The volume is applied once, when the clip starts, so later volume changes do
      // not reach the file, unlike Unity's live output.
      string dir = Environment.GetEnvironmentVariable("UNITY_SPEAKER_DIR");
      if (string.IsNullOrEmpty(dir)) return;
      Directory.CreateDirectory(dir);
      var data = new float[c._data.Length];
      for (int i = 0; i < data.Length; i++) data[i] = c._data[i] * vol;
      string name = string.Join("_", (c.name ?? "").Split(Path.GetInvalidFileNameChars()));
      Wav.Write(Path.Combine(dir, Interlocked.Increment(ref _speakerCount).ToString("D4") + "_" + name + ".wav"), data, c.channels, c.frequency);
    }
  }

  public static class Microphone
  {
    class Recording
    {
      public AudioClip clip;
      public bool loop, ended;
      public long startTicks, written;
      public float[] heard;   // the microphone WAV at the clip's rate
    }

    static readonly Dictionary<string, Recording> _recordings = new Dictionary<string, Recording>();
    static readonly Stopwatch _clock = Stopwatch.StartNew();

    /// <summary>
    /// Always this single name here, whereas Unity lists the microphones actually connected.
    /// </summary>
    public static string[] devices { get { return new[] { "Microphone" }; } }

    // Forgets all recordings (for EngineLoop.Reset).
    internal static void Reset() { _recordings.Clear(); }

    public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
    {
      End(deviceName);
      var rec = new Recording { loop = loop, startTicks = _clock.ElapsedTicks, heard = new float[0] };
      rec.clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false, false);
      rec.clip._beforeRead = () => Fill(rec);
      // Samples come from the UNITY_MICROPHONE_WAV file instead of a recording device, and silence
      // fills the clip without it. Only the first channel is kept, resampled by taking the nearest
      // earlier frame.
      string wav = Environment.GetEnvironmentVariable("UNITY_MICROPHONE_WAV");
      if (!string.IsNullOrEmpty(wav))
      {
        int channels, rate;
        float[] src = Wav.Read(File.ReadAllBytes(wav), out channels, out rate);
        long count = (long)(src.Length / channels) * frequency / rate;
        rec.heard = new float[count];
        for (long i = 0; i < count; i++) rec.heard[i] = src[i * rate / frequency * channels];
      }
      _recordings[deviceName ?? ""] = rec;
      return rec.clip;
    }

    // Writes what was heard since the last fill into the clip (wrapping when looping).
    static void Fill(Recording rec)
    {
      if (rec.ended) return;
      int length = rec.clip.samples;
      long total = (long)((double)(_clock.ElapsedTicks - rec.startTicks) / Stopwatch.Frequency * rec.clip.frequency);
      if (!rec.loop && total >= length) { total = length; rec.ended = true; }
      for (long i = Math.Max(rec.written, total - length); i < total; i++)
        rec.clip._data[i % length] = i < rec.heard.Length ? rec.heard[i] : 0f;
      rec.written = total;
    }

    public static int GetPosition(string deviceName)
    {
      Recording rec;
      if (!_recordings.TryGetValue(deviceName ?? "", out rec) || rec.clip.samples == 0) return 0;
      Fill(rec);
      return (int)(rec.loop ? rec.written % rec.clip.samples : rec.written);
    }

    public static bool IsRecording(string deviceName)
    {
      Recording rec;
      if (!_recordings.TryGetValue(deviceName ?? "", out rec)) return false;
      Fill(rec);
      return !rec.ended;
    }

    public static void End(string deviceName)
    {
      Recording rec;
      if (!_recordings.TryGetValue(deviceName ?? "", out rec)) return;
      Fill(rec);
      rec.ended = true;
      rec.clip._beforeRead = null;
      _recordings.Remove(deviceName ?? "");
    }
  }

  // 16-bit PCM WAV files: read to interleaved floats, written from them.
  internal static class Wav
  {
    internal static float[] Read(byte[] b, out int channels, out int frequency)
    {
      channels = 1; frequency = 44100;
      int pos = 12;
      while (pos + 8 <= b.Length)
      {
        string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
        int size = BitConverter.ToInt32(b, pos + 4);
        pos += 8;
        if (id == "fmt ")
        {
          channels = BitConverter.ToInt16(b, pos + 2);
          frequency = BitConverter.ToInt32(b, pos + 4);
        }
        else if (id == "data")
        {
          int n = (size < 0 ? b.Length - pos : Math.Min(size, b.Length - pos)) / 2;
          var data = new float[n];
          for (int i = 0; i < n; i++) data[i] = BitConverter.ToInt16(b, pos + 2 * i) / 32768f;
          return data;
        }
        pos += size + (size & 1);
      }
      return new float[0];
    }

    internal static void Write(string path, float[] data, int channels, int frequency)
    {
      using (var w = new BinaryWriter(File.Create(path)))
      {
        w.Write("RIFF".ToCharArray()); w.Write(36 + data.Length * 2); w.Write("WAVEfmt ".ToCharArray());
        w.Write(16); w.Write((short)1); w.Write((short)channels); w.Write(frequency);
        w.Write(frequency * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
        w.Write("data".ToCharArray()); w.Write(data.Length * 2);
        foreach (float f in data) w.Write((short)Math.Round(Math.Max(-1f, Math.Min(1f, f)) * 32767));
      }
    }
  }
}
