/*
 * Exposes a read-only profile name string and an empty static Install method.
 */
using UnityEngine;

public class Credentials
{
  public readonly static string profileName = "demo-gamelift-unity";
  public static void Install()
  {
  }
}
