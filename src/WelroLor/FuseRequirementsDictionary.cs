/*
 * Maps a pair of affix level max and current affix level to the fuse points needed at that step. A
 * lookup of a missing pair throws ArgumentOutOfRangeException. Setting a pair inserts it or
 * overwrites the existing value.
 */
using System;
using System.Collections.Generic;

namespace WelroLor
{
	public class FuseRequirementsDictionary : Dictionary<KeyValuePair<byte, byte>, ushort>
	{
		public FuseRequirementsDictionary() {}

		public FuseRequirementsDictionary(int capacity) : base(capacity) {}

		public ushort GetFuseRequirement(byte affixLevelMax, byte affixLevel)
		{
			var key = new KeyValuePair<byte, byte>(affixLevelMax, affixLevel);
			ushort fuseRequirement;
			if (!this.TryGetValue(key, out fuseRequirement))
			{
				throw new ArgumentOutOfRangeException(string.Format("No entry for Affix level max {0} and Affix level {1}!", affixLevelMax, affixLevel));
			}

			return fuseRequirement;
		}

		public void SetFuseRequirement(byte affixLevelMax, byte affixLevel, ushort fuseRequirement)
		{
			var key = new KeyValuePair<byte, byte>(affixLevelMax, affixLevel);
			if (!this.ContainsKey(key))
			{
				this.Add(key, fuseRequirement);
			}
			else
			{
				this[key] = fuseRequirement;
			}
		}
	}
}
