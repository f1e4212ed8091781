/// <summary>
/// The first attempt of ControlCenter.AddFriend; AddByName tries username, email, display name and
/// PlayFab id in turn.
/// </summary>
public enum FriendAddType
{
    AddByName = 0,
    AddByEmail = 1,
    AddByDisplayName = 2,
    AddByPlayFabId = 3
}
