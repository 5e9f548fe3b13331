/*
 * Base for afflictions driven by one effect data of type T. Starting cosmetics attaches and
 * activates that effect's VFX prefab on the character, if one is set. Stopping detaches and ends
 * it, then clears m_Vfx, so stopping again, or stopping when no prefab was set, does nothing.
 */
namespace WelroLor
{
	public abstract class SimpleAffliction<T> : Affliction where T : AfflictionEffectData, new()
	{
		protected T m_AfflictionEffectData;
		protected VfxComponentBase m_Vfx;
		
		protected SimpleAffliction(AfflictionData afflictionData, T afflictionEffectData)
			: base(afflictionData)
		{
			m_AfflictionEffectData = afflictionEffectData;
		}
		
		public override void StartCosmetics(GameCharacter character)
		{
			if (m_AfflictionEffectData.m_VfxPrefab == null)
			{
				return;
			}

			m_Vfx = character.AttachVfx(m_AfflictionEffectData.m_VfxPrefab, m_AfflictionEffectData.m_VfxAttachmentOffsetFactor);
			m_Vfx.ActivateVFX();
		}

		public override void StopCosmetics(GameCharacter character)
		{
			if (m_Vfx == null)
			{
				return;
			}

			character.DetachVfx(m_Vfx);
			m_Vfx.EndVfx();
			m_Vfx = null;
		}
	}
}
