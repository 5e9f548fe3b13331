/*
 * Serializable preset entries: a main prefab with material alias, orientation constraint, caster
 * flag and MainProbability defaulting to 100, plus alternative prefabs each holding an integer
 * Probability defaulting to 1.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace WelroLor
{
    [Serializable]
	public class PresetAlternativeElement {
		public GameObject Prefab;
		public int Probability = 1;

		public PresetAlternativeElement (GameObject prefab, float proba = 1f)
		{
			Prefab = prefab;
			Probability = 1;
		}
	}

    [Serializable]
	public class PresetElement {
		public GameObject Prefab;
		public MightyMaterialAlias MaterialAlias;
		public OrientationConstraint OrientationConstraint;
		public int MainProbability = 100;
		public bool Caster;
		public List<PresetAlternativeElement> AlternativeElements = new List<PresetAlternativeElement> ();
	}


}
