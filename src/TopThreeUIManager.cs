using Assets.Scripts;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows up to cUILeadersMaxSize players with the most kills, ordered from most kills down; players
/// with zero kills never appear.
/// </summary>
public class TopThreeUIManager : MonoBehaviour
{
  [SerializeField] private TextMeshProUGUI[] namesTxt;
  [SerializeField] private TextMeshProUGUI[] killsTxt;

  public TMP_Text EliminationTextHeader;
  private List<int> LeaderList;
  public static TopThreeUIManager instance;

  Image image;

  private void Awake()
  {
    instance = this;
    LeaderList = new List<int>();

    image = GetComponent<Image>();

    image.enabled = false; 
  }

  private void Start()
  {
    foreach (TextMeshProUGUI txt in namesTxt)
    {
      txt.transform.parent.gameObject.SetActive(false);
    }

    foreach (TextMeshProUGUI txt in killsTxt)
    {
      txt.transform.parent.gameObject.SetActive(false);
    }

    EliminationTextHeader.gameObject.SetActive(false);

  }

  private void Update()
  {
  }

  public void UpdateTopLeaders()
  {
    //here we are scanning all our ships and checking whether each one belongs in the leader list
    for (int i = 0; i < GameParameters.MaxShips; i++)
    {
      CheckNewLeader(i);
    }

    if (LeaderList.Count > 0)
    {
      SortLeaderList();
      TurnOnText();
    }

  }

  /// <summary>
  /// Here we're checking to see if a new player is a leader contender 
  /// </summary>
  /// <param name="SpaceObjectId"></param>
  public void CheckNewLeader(int SpaceObjectId)
  {
    int kills = GetKills(SpaceObjectId);
    if (kills > 0)
    {
      int leastKills = 0;
      //Check if the leader list is full

      if (LeaderList.Count == GameParameters.cUILeadersMaxSize)
      {
        SortLeaderList();
        leastKills = GetKills(LeaderList.Last());
      }

      // if our score is more than the smallest score in the existing leader list then we need to replace it 
      // only places that have a record can be replaced 
      if ((kills > leastKills) && !IsInLeaders(SpaceObjectId))
      {
        InsertNewName(SpaceObjectId);
      }
    }
  }

  private void InsertNewName(int SpaceObjectId)
  {
    if (LeaderList.Count == GameParameters.cUILeadersMaxSize)
    {
      // Removes the entry with the fewest kills, which is last because the caller sorted just
      // before.
      LeaderList.RemoveAt(GameParameters.cUILeadersMaxSize - 1);
    }
    LeaderList.Add(SpaceObjectId);
  }

  /// <summary>
  /// Sort list of leaders with most kills
  /// </summary>
  private void SortLeaderList()
  {
    // Bubble sort by kills in descending order; each pass that makes no swap ends the loop early.
    // Kill counts are read live, so a re-sort changes the order as scores change.
    for (int i = 0; i < LeaderList.Count - 1; i++)
    {
      // Stays true only while no swap has happened in this pass.
      bool sorted = true;
      for (int x = 0; x < LeaderList.Count - 1; x++)
      {
        if (GetKills(LeaderList[x]) < GetKills(LeaderList[x + 1]))
        {
          int tempId = LeaderList[x + 1];
          LeaderList[x + 1] = LeaderList[x];
          LeaderList[x] = tempId;

          sorted = false;
        }
      }
      if (sorted)
      {
        //list is sorted, return
        break;
      }
    }
  }

  private void TurnOnText()
  {
    EliminationTextHeader.gameObject.SetActive(true);
    image.enabled = true;
    // namesTxt and killsTxt must each have at least cUILeadersMaxSize entries. Slots past the list
    // count keep their old text.
    for (int i = 0; i < LeaderList.Count; i++)
    {
      namesTxt[i].transform.parent.gameObject.SetActive(true);
      killsTxt[i].transform.parent.gameObject.SetActive(true);
      namesTxt[i].text = GetName(LeaderList[i]);
      killsTxt[i].text = GetKills(LeaderList[i]).ToString();
    }
  }

  public bool IsInLeaders(int SpaceObjectId)
  {
    return LeaderList.Contains(SpaceObjectId);
  }

  public int LeaderIndex(int SpaceObjectId)
  {
    return LeaderList.IndexOf(SpaceObjectId);
  }
  //Get kills info
  private int GetKills(int SpaceObjectId)
  {
    // SpaceObjectId must be a valid index, below MaxShips, into PlayerKillsById and PlayerNames.
    return GameController.instance.PlayerStats.PlayerKillsById[SpaceObjectId];
  }
  //Get Name Info
  private string GetName(int SpaceObjectId)
  {
    return GameController.instance.PlayerNames[SpaceObjectId];
  }
}
