/*
 * Declares a Ship subtype that adds no members of its own.
 */
using UnityEngine;

public class RandomMovement : Ship
{
}
