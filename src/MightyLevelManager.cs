/*
 * Empty MonoBehaviourExtended subclass with no members of its own.
 */
using Rendavio;
using UnityEngine;

public class MightyLevelManager : MonoBehaviourExtended
{
}
