using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Common interface for composed and single-particle effects that can be attached, played and
	/// ended.
	/// </summary>
	public interface VfxComponentBase
	{
		void ActivateVFX();
		
		void EndVfx();
		
		GameObject GetGameObject();
		
		// VFX can be attached to any characters or projectiles
		// attachmentOffsetFactor permits to attach VFX to specific bodypart of a character, e.g.: if set to (0;0;0), it means that it will be attached to "attachmentTransform" position (staff if the character wears a staff)
		void Attach(Transform attachmentTransform, Bounds attachmentWorldBounds, Vector3 attachmentOffsetFactor);
		
		void Detach();
	}
}
