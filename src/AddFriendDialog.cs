using System.Collections.Generic;
using TMPro;
using PlayFab;
using UnityEngine.UI;
using UnityEngine;
using Assets.Scripts;

/// <summary>
/// Dialog for adding a friend by username or email.
/// </summary>
public class AddFriendDialog : MonoBehaviour
{
    public TMP_Text MessageArea;
    public GameObject OkButton;
    public GameObject CancelButton;
    public GameObject ConfirmButton;
    public TMP_InputField FriendsInputField;
    bool ErrorMode;
    bool SkipCapCheck;
    Button ConfirmButtonComponent;

    private void Awake()
    {
        ConfirmButtonComponent = ConfirmButton.GetComponent<Button>();
        LogHandler.Assert(ConfirmButtonComponent != null, "missing confirm button");
    }

    private void Update()
    {
        if (!ErrorMode)
        {
            ConfirmButton.SetActive(true);
            ConfirmButtonComponent.interactable = !string.IsNullOrEmpty(FriendsInputField.text);
        }
    }

    /// <summary>
    /// Closes this dialog and shows the menu error when the list is full; the caller must stop when
    /// this returns false.
    /// </summary>
    bool IsRoomForMoreFriends()
    {
        if (FriendsSetsHandler.FriendsCount >= GameParameters.cFriendsMaxCount)
        {
            LogHandler.LogWarning("AddFriendDialog too many friends, closing us down");

            PersistentData.ErrorMessageForMenu = "Friends List Full";
            UIHandler.instance.ActivateMenuError();
            UIHandler.instance.ToggleAddFriendsDialogPanel(false);
            return false;
        }
        return true;
    }
    /// <summary>
    /// Set this dialog to add friend state or warn that full
    /// </summary>
    void OnEnable()
    {
        LogHandler.Log(
            $"AddFriendDialog OnEnable FriendsCount: {FriendsSetsHandler.FriendsCount} cFriendsMaxCount: {GameParameters.cFriendsMaxCount}");

        // SkipCapCheck is never set true here, so the cap is always checked when the dialog opens.
        if (!SkipCapCheck && !IsRoomForMoreFriends())
        {
            return;
        }
        SkipCapCheck = false;

        LogHandler.Assert(MessageArea != null, "Missing MessageArea assignment");
        MessageArea.text = "Enter Final Pilot Username or Email";
        OkButton.SetActive(false);
        FriendsInputField.transform.gameObject.SetActive(true);
        CancelButton.SetActive(true);
        ErrorMode = false;
    }

    /// <summary>
    /// Send the friends invite.  Revalidate that you are not overloaded.
    /// </summary>
    public void OnFriendsConfirm()
    {
        // Validate again.  only one friends button can be active so they should be fine.  Still race conditions.
        if (!IsRoomForMoreFriends())
        {
            return;
        }

        ControlCenter.instance.AddFriend(FriendsInputField.text, DisplayFriendResultMsg, (int) FriendAddType.AddByName);
    }

    /// <summary>
    /// Ok callback from error message.  Return to default state on error.
    /// </summary>
    public void OnFriendErrorOk()
    {
        // Calling OnEnable puts the dialog back into input mode and checks the cap again, so a
        // full list closes it.
        OnEnable();
    }

    /// <summary>
    /// callback from add friend. Message is PlayFab message on message you either have a message
    /// or no message.
    /// </summary>
    /// <param name="message"></param>
    public void DisplayFriendResultMsg(string message)
    {
        // Error mode stops Update from bringing back the confirm button while the result is
        // showing.
        ErrorMode = true;
        // A null message means success; an empty string is shown as blank text but still clears
        // the input.
        MessageArea.text = message ?? "Friend Added";
        if (string.IsNullOrEmpty(message)) // no message means success, so clear the input field
        {
            FriendsInputField.text = string.Empty;
        }
        FriendsInputField.transform.gameObject.SetActive(false);
        OkButton.SetActive(true);
        ConfirmButton.SetActive(false);
        CancelButton.SetActive(false);
    }
}
