/*
 * Empty MonoBehaviourExtended subclass in WelroLor with no members of its own.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public class MightyPostProcessManager : MonoBehaviourExtended
	{
	}
}
