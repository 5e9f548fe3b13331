/*
 * Component holding an environment mesh's shadow objects; the constructor starts the list empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WelroLor
{
	public class EnvironmentMeshWithShadows : MonoBehaviour
	{
		public List<GameObject>	Shadows;

		public EnvironmentMeshWithShadows()
		{
			Shadows = new List<GameObject>();
		}
	}
}
