/*
 * Holds a layer range as two inspector integers, both defaulting to -1.
 */
using System.Collections.Immutable;
using TMPro;
using UnityEngine;

public class MidgroundAsset : MonoBehaviour
{
    public int MaxLayer = -1;
    public int MinLayer = -1;
}
