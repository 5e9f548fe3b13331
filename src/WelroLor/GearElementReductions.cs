/*
 * Serializable holder for three float values, stored in the Normal, Hard and VeryHard fields.
 */
using System;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class GearElementReductions
    {
        public float Normal;

        public float Hard;

        public float VeryHard;
    }
}
