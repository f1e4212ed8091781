/*
 * Helpers for rich-text colour tags.
 */
using UnityEngine;

public static class StringExtensions
{
    public static string AddColor(this string text, Color col)
    {
        return "<color=" + ColorHexFromUnityColor(col) + ">" + text + "</color>";
    }

    /// <summary>
    /// ToHtmlStringRGBA gives eight hex digits, so opaque red becomes "#FF0000FF".
    /// </summary>
    public static string ColorHexFromUnityColor(this Color unityColor)
    {
        return "#" + ColorUtility.ToHtmlStringRGBA(unityColor);
    }
}
