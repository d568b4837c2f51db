// Stand-in for the Unity player: builds the scene, then runs frames in real time while it takes
// typed commands, one per line, from standard input (typed, or a file piped in). The end of the
// input, "quit" and Application.Quit end it.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
  public static int Main(string[] args)
  {
    var commands = new BlockingCollection<string>();
    var reader = new Thread(() =>
    {
      string line;
      while ((line = Console.ReadLine()) != null)
        commands.Add(line);
      commands.CompleteAdding();
    });
    reader.IsBackground = true;

    Scene.Build();
    reader.Start();

    // A command is taken at a frame boundary, one per frame; "wait" holds back the next one.
    var clock = Stopwatch.StartNew();
    double waitUntil = 0;
    while (!EngineLoop.QuitRequested)
    {
      string command;
      if (clock.Elapsed.TotalSeconds >= waitUntil)
      {
        if (commands.TryTake(out command))
        {
          float wait = 0f;
          try
          {
            if (!Apply(command.Trim(), out wait))
              break;
          }
          catch (Exception e)
          {
            // As in Unity, a script's exception is logged and the app goes on.
            UnityEngine.Debug.LogError((e.InnerException ?? e).ToString());
          }
          waitUntil = clock.Elapsed.TotalSeconds + wait;
        }
        else if (commands.IsCompleted)
          break;
      }
      EngineLoop.Frame();
      Thread.Sleep(10);
    }
    return 0;
  }

  // Applies one command; false for "quit". wait is how long to run frames before the next one.
  static bool Apply(string command, out float wait)
  {
    wait = 0f;
    if (command.Length == 0 || command.StartsWith("#"))
      return true;
    Console.WriteLine("> " + command);
    string[] parts = command.Split(new[] { ' ' }, 2);
    string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
    switch (parts[0])
    {
      case "tap":
        if (Scene.Tap(arg) == null && arg.Length > 0)
          Console.WriteLine("no active object " + arg);
        break;
      case "type":
        string[] pathAndText = arg.Split(new[] { ' ' }, 2);
        if (!Scene.Type(pathAndText[0], pathAndText.Length > 1 ? pathAndText[1] : string.Empty))
          Console.WriteLine("no active input " + pathAndText[0]);
        break;
      case "key":
        KeyCode key;
        if (Enum.TryParse(arg, true, out key))
          EngineLoop.Key(key);
        else
          Console.WriteLine("unknown key " + arg);
        break;
      case "wait":
        if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out wait))
          Console.WriteLine("wait needs seconds: " + arg);
        break;
      case "pause":
        EngineLoop.Pause(true);
        break;
      case "resume":
        EngineLoop.Pause(false);
        break;
      case "screen":
        Console.Write(Scene.Screen());
        break;
      case "quit":
        return false;
      default:
        Console.WriteLine("unknown command " + parts[0] + " (tap, type, key, wait, pause, resume, screen, quit)");
        break;
    }
    return true;
  }
}
