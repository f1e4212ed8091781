using System.Linq;
using UnityEngine;

/// <summary>
/// Character rules of the account forms. Usernames hold letters, digits, dashes and underscores;
/// passwords also hold the special characters ! . ( ) _ and -.
/// </summary>
public class InputValidator : MonoBehaviour
{
    private const string UsernameSpecials = "-_";
    private const string EmailSpecials = "-_.@+";
    private const string PasswordSpecials = "!.()_-";

    private static bool IsAsciiLetterOrDigit(char c)
    {
        return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9');
    }

    /// <summary>
    /// True when the username holds only letters, digits, dashes and underscores.
    /// </summary>
    public bool ValidateInput(string input)
    {
        return input.All(c => IsAsciiLetterOrDigit(c) || UsernameSpecials.IndexOf(c) >= 0);
    }

    /// <summary>
    /// True when the password holds only letters, digits and ! . ( ) _ -.
    /// </summary>
    public bool ValidatePasswordInput(string input)
    {
        return input.All(c => IsAsciiLetterOrDigit(c) || PasswordSpecials.IndexOf(c) >= 0);
    }

    /// <summary>
    /// Keystroke filter for username and email fields: drops every character that fits neither.
    /// </summary>
    public string ValidateCharacters(string input)
    {
        return new string(input.Where(c => IsAsciiLetterOrDigit(c) || EmailSpecials.IndexOf(c) >= 0).ToArray());
    }

    /// <summary>
    /// Keystroke filter for password fields: drops spaces and characters outside printable ASCII.
    /// ValidatePasswordInput then checks the whole password more strictly.
    /// </summary>
    public string ValidatePasswordCharacters(string input)
    {
        return new string(input.Where(c => c > ' ' && c <= '~').ToArray());
    }
}
