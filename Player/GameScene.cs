// The start's game scene (build index 2): the match's controller, camera, HUD and the prefabs it spawns.
using UnityEngine;

public static partial class Scenes
{
    static void Game()
    {
        Common();
        Load();
    }
}
