/*
 * Drives the match HUD each frame while the game runs and is not paused. It shows a
 * minutes-and-seconds countdown, the mode icon, the ships-alive count and the kills of the
 * followed player. In doom mode the countdown is zoneTime, which other code sets and this class
 * runs down to zero; otherwise it is the time left until doom mode.
 */
using UnityEngine;
using System;
using TMPro;
using Unity.VectorGraphics;

public class StatsHandler : MonoBehaviour
{
    public TMP_Text ZoneTimeText;
    public SVGImage GameModeIcon;
    public Sprite SpawnModeIcon;
    public Sprite DoomModeIcon;

    public TMP_Text PlayersLeftText;
    public TMP_Text KillsText;

    public float zoneTime;
    /// <summary>
    /// Holds whichever instance ran Awake last.
    /// </summary>
    public static StatsHandler instance;
    void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        zoneTime = 0;
        GameModeIcon.sprite = SpawnModeIcon;
    }
    // Update is called once per frame
    void Update()
    {
        //update the time till zone change
        if (GameController.instance.GameStarted && !GameController.PauseGame)
        {
            if (zoneTime > 0)
            {
                zoneTime -= Time.deltaTime;
                // Clamped so the countdown stops at 0 and does not go negative.
                zoneTime = Math.Max(0, zoneTime);
            }

            int sec = 0;

            if (GameController.instance.DoomMode)
            {
                GameModeIcon.sprite = DoomModeIcon;
                sec = Mathf.FloorToInt(zoneTime);
            }
            else
            {
                GameModeIcon.sprite = SpawnModeIcon;
                // Measured against unscaled time, so time scaling does not change the countdown.
                sec = Mathf.FloorToInt(GameController.instance.TimeToDoomMode - Time.unscaledTime);
            }

            // For example, sec 125 gives min 2 and secResult 5, shown as "2:05".
            int min = Mathf.FloorToInt(sec / 60F);
            int secResult = Mathf.FloorToInt(sec - (min * 60));

            string currentZoneTimeRemaining = string.Format("{0:0}:{1:00}", min, secResult);
            ZoneTimeText.text = currentZoneTimeRemaining;
            PlayersLeftText.text = GameController.instance.ShipsAlive.ToString();

            // Kills are shown only while the camera follows a ship, so the index is never -1.
            if (GameController.instance.CameraFollowID > -1)
            {
                KillsText.text = GameController.instance.PlayerStats.PlayerKillsById[GameController.instance.CameraFollowID].ToString();
            }
        }
    }
}
