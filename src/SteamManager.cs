using UnityEngine;

#if !DISABLESTEAMWORKS
using Steamworks;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get { return false; } }
}
#endif
