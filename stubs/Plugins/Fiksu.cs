// Stand-in for Fiksu (install analytics): Initialize only prints a line.
using UnityEngine;

public static class Fiksu
{
  public static void Initialize()
  {
    Debug.Log("Fiksu: initialised (stand-in, nothing is sent)");
  }
}
