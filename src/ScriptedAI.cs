/*
 * Declares a subclass of Ship that adds no members of its own.
 */
using UnityEngine;
using Assets.Scripts;

public class ScriptedAI : Ship
{



}
