/*
 * Gives a set of cloud objects a shared look and sets how fast they rotate. Awake copies the
 * serialized material into a per-instance material, then Initialize puts the mesh and that copy on
 * every cloud, writes the ambient colour, and sets the rotation clip's speed. OnValidate reruns
 * Initialize after inspector edits, but Initialize does nothing until Awake has made the copy.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	[RequireComponent(typeof(Animation))]
	public sealed class MightyClouds : MonoBehaviourExtended
	{
		private const string ANIMATION_NAME = "CloudRotation";

		[SerializeField] public Mesh m_cloudMesh;
		[SerializeField] private Material m_cloudMaterial;
		private Material m_customCloudMaterial;
		[SerializeField] private List<GameObject> m_clouds = new List<GameObject>();
		[SerializeField] public Color m_ambientColor = Color.white;
		[SerializeField] public float m_revolutionTime = 1f;

		void Awake()
		{
			// The copy keeps _AmbientColor changes from altering the shared material asset.
			m_customCloudMaterial = new Material(m_cloudMaterial);
			Initialize();
		}

		void OnValidate()
		{
			Initialize();
		}

		public void Initialize()
		{
			if (m_customCloudMaterial == null)
				return;

			m_customCloudMaterial.SetColor("_AmbientColor", m_ambientColor);

			for (int i = 0; i < m_clouds.Count; i++)
			{
				// Set Mesh
				MeshFilter meshFilter = m_clouds[i].GetComponent<MeshFilter>();
				meshFilter.mesh = m_cloudMesh;

				// Set material
				MeshRenderer meshRenderer = m_clouds[i].GetComponent<MeshRenderer>();
				meshRenderer.sharedMaterial = m_customCloudMaterial;
			}

			// Set animaton speed
			Animation animation = GetComponent<Animation>();
			// The speed is the inverse of the revolution time. For example, 4 gives 0.25, so a
			// one-second clip takes four seconds per loop. A time of 0 gives an infinite float
			// speed.
			animation[ANIMATION_NAME].speed = 1 / m_revolutionTime;
		}
	}
}
