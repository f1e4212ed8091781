/*
 * Keeps a text-only kill feed. AddKillFeedMessage builds a rich-text line for a death and appends
 * it with an expiry time. Update rebuilds the single TMP text field every frame from the newest
 * entries. The static instance is set in Awake, so callers can use it only after this component
 * has awoken.
 */
using Assets.Scripts;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class KillFeedSimpleHandler : MonoBehaviour
{
    public static KillFeedSimpleHandler instance;
    public TMP_Text KillFeedTextField;

    private class KillFeedElement
    {
        public float timeToDestroy;
        public string message;
    };

    public enum CauseOfDeath
    {
        Zone,
        Collision,
        BuffedCollision,
        OutOfBounds,
        Enemy
    }

    /// <summary>
    /// Only the newest MaximumItems entries are shown; older ones stay in the list until they
    /// expire.
    /// </summary>
    public int MaximumItems = 6;
    /// <summary>
    /// These values are inserted unchanged into TextMeshPro color tags.
    /// </summary>
    public string VictimColor = "#86ecfe";
    public string SourceColor = "red";
    public float SecondsToLive = 5;

    // Private fields
    private List<KillFeedElement> KillFeed;

    void Awake()
    {
        instance = this;

        KillFeed = new List<KillFeedElement>();
    }

    void Start()
    {
    }
    
    void Update()
    {
        // Removes at most one entry per frame, and only the oldest. Every entry gets the same
        // lifetime and is appended in order, so the head always expires first.
        if (KillFeed.Count > 0 && KillFeed[0].timeToDestroy <= Time.fixedTime)
        {
            KillFeed.RemoveAt(0);
        }

        string message = string.Empty;

        // Walks from newest to oldest. With 8 entries and MaximumItems 6, indices 7 down to 2 are
        // shown. With 3 entries, indices 2, 1 and 0 are shown and the remaining passes are
        // skipped.
        int SizeOfKillFeed = KillFeed.Count - 1;

        for (int i = 0; i < MaximumItems; i++)
        {
            if (SizeOfKillFeed - i >= 0)
            {
                KillFeedElement KillElement = KillFeed[(SizeOfKillFeed - i)];
                message += KillElement.message + "\n";
            }
        }

        KillFeedTextField.text = message;
    }

    public void  AddKillFeedMessage(string player, string source, CauseOfDeath causeOfDeath)
    {
        KillFeedElement newElement = new KillFeedElement
        {
            timeToDestroy = Time.fixedTime + SecondsToLive,
            
            message = CreateDeathMessage(player, source, causeOfDeath)
        };

        // Compares the finished text, so an identical victim, source and cause is dropped while
        // the same line is still in the feed.
        if (KillFeed.All(e => e.message != newElement.message))
        {
            KillFeed.Add(newElement);
        }
        else
        {
            LogHandler.LogWarning("KillFeed ignoring duplicate message: " + newElement.message);
        }
    }

    /// <summary>
    /// A blank or whitespace source selects the wording without a killer for the three causes that
    /// can name one. Trim is called on source in those cases, so it must not be null there.
    /// </summary>
    private string CreateDeathMessage(string player, string source, CauseOfDeath causeOfDeath)
    {
        
        string message = string.Empty;

        switch (causeOfDeath)
        {
            case CauseOfDeath.BuffedCollision:
                if (source.Trim() != string.Empty)
                {
                    message = "<color=" + VictimColor + ">" + player + "</color> bounced to death by <color=" + SourceColor + ">" + source + "</color>";
                }
                else
                {
                    message = "<color=" + VictimColor + ">" + player + "</color> bounced to death";
                }
                break;
            case CauseOfDeath.Zone:
                message = "<color=" + VictimColor + ">" + player + "</color> succumbed to the <color=red>Zone</color>";
                break;  
            
            case CauseOfDeath.Collision:
                if (source.Trim() != string.Empty)
                {
                    message = "<color=" + VictimColor + ">" + player + "</color> crashed into <color=" + SourceColor + ">" + source + "</color> and died";
                }
                else
                {
                    message = "<color=" + VictimColor + ">" + player + "</color> died to a collision";
                }
                break;

            case CauseOfDeath.OutOfBounds:
                message = "<color=" + VictimColor + ">" + player + "</color> wandered too far.";
                break;

            case CauseOfDeath.Enemy:
                if (source.Trim() != string.Empty)
                {
                    message = "<color=" + SourceColor + ">" + source + "</color> killed <color=" + VictimColor + ">" + player + "</color>";
                }
                else
                {
                    message = "<color=" + VictimColor + ">" + player + "</color> broke the universe";
                }
                break;

            // An unlisted cause logs an error and returns an empty message. AddKillFeedMessage
            // still queues it unless an empty entry is already present.
            default:
                LogHandler.LogError(" Bad cause of death " + causeOfDeath.ToString());
                break;
        }

        LogHandler.Log("CreateDeathMessage " + message);

        return message;
    }
}
