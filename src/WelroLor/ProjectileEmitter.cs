/*
 * Places an emitter from its owner's transform and copies the owner's id, stats and sides. It then
 * runs a behavior tree, and EmitProjectile launches pooled projectiles carrying that data. The
 * expected order is: Initialize to back up the scale, InitializeSequence for the tree and prefab
 * list, then InheritOwnerCharacteristics and SetEffect, then StartSequence. When the tree ends,
 * OnSequenceEnded restores the scale, moves the emitter under the entities manager, disables the
 * tree and deactivates the object.
 */
using UnityEngine;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using Rendavio;

namespace WelroLor
{
	[RequireComponent(typeof (BehaviorTree))]
	public class ProjectileEmitter : MonoBehaviourExtended
	{
		protected BehaviorTree m_BehaviorTree;
		protected Vector3 m_LocalScaleBackup;
		protected bool m_IsInitialized = false;
		protected ActionEffectLogic m_ActionEffect;
		protected ushort m_SourceId;
		protected TargetableSide m_SourceSide;
		protected TargetableSide m_SourceAttackingSide;
		/// <summary>
		/// Refilled from the owner's current stats by Reset on each inheritance, so one instance is
		/// reused across runs.
		/// </summary>
		protected StatsComponent m_SourceStats = new StatsComponent();
		/// <summary>
		/// Flattened length of the attachment offset, passed to every emitted projectile. Only the
		/// attached path sets it; otherwise it keeps its previous value.
		/// </summary>
		protected float m_ProjectileAppearanceLife;
		
		private void Awake()
		{
			m_BehaviorTree = GetComponent<BehaviorTree>();
		}
		
		private void Start()
		{
			// Subscribed in Start, after Awake has fetched the tree.
			m_BehaviorTree.OnBehaviorEnd += OnSequenceEnded;
		}
		
		public void Initialize()
		{
			m_IsInitialized = true;
			// Reset restores the scale saved here.
			m_LocalScaleBackup = transform.localScale;
		}
		
		public void InitializeSequence(ExternalBehaviorTree externalBehaviorTree, List<GameObject> projectilePrefabs)
		{
			m_BehaviorTree.ExternalBehavior = externalBehaviorTree;
			m_BehaviorTree.SetVariableValue(ProjectileEmitterConst.BehaviorTree.ProjectilePrefabArray, projectilePrefabs);
			m_BehaviorTree.CheckForSerialization();
		}
		
		public void Reset()
		{
			m_IsInitialized = false;
			// Restores the backed-up scale and parks the emitter under the entities manager;
			// passing false keeps its local position values.
			transform.localScale = m_LocalScaleBackup;
			transform.SetParent(WelroLorEntitiesManager.Instance.transform, false);
		}
		
		public void InheritOwnerCharacteristics(IMightyActionSource source, bool isAttached, Vector3 m_AttachmentOffsetFactor)
		{
			// Height value used by every placement path below.
			float STATIC_ID_OH_MY_GOD_PLEASE_HELP_ME_hate_ID_and_static = 1.5f;
			Transform sourceTransform = source.GetTransform();
			if (isAttached)
			{
				Transform toUse = null;
				Transform mainHandTransform = source.GetMainHandTransform();
				if (mainHandTransform != null)
				{
					// Parents without keeping the world position, then overrides it: the hand's x
					// and z at the fixed height, facing the owner's rotation.
					transform.SetParent(sourceTransform, false);
					transform.position = new Vector3(mainHandTransform.position.x,
					                                 STATIC_ID_OH_MY_GOD_PLEASE_HELP_ME_hate_ID_and_static,
					                                 mainHandTransform.position.z);
					transform.rotation = sourceTransform.rotation;
					toUse = mainHandTransform;
				}
				else
				{
					transform.SetParent(sourceTransform, false);
					// Local height is 1.5 divided by the owner's y scale, minus the owner's world
					// y. An unrotated owner at y 0 with y scale 2 gives local 0.75, which is world
					// height 1.5.
					transform.localPosition = new Vector3(0,
					                                      STATIC_ID_OH_MY_GOD_PLEASE_HELP_ME_hate_ID_and_static / sourceTransform.lossyScale.y 
					                                      - sourceTransform.position.y,
					                                      0);
					toUse = sourceTransform;
				}

				// Converts the offset factor from toUse's local space into a world vector, removes
				// its height and keeps its length. For example, (0,0,2) on an unscaled transform
				// gives 2.
				Vector3 offset = toUse.TransformPoint(m_AttachmentOffsetFactor);
				offset -= toUse.position;
				offset.Set(offset.x, 0, offset.z);
				m_ProjectileAppearanceLife = offset.magnitude;
			}
			else
			{
				transform.SetParent(WelroLorEntitiesManager.Instance.transform, false);
				transform.position = new Vector3(sourceTransform.position.x,
				                                 STATIC_ID_OH_MY_GOD_PLEASE_HELP_ME_hate_ID_and_static,
				                                 sourceTransform.position.z);
				
				// Multiplies the current local scale by the owner's world scale. Reset restores
				// the value backed up in Initialize.
				transform.localScale = Vector3.Scale(transform.localScale, sourceTransform.lossyScale);
			}
			
			// The layer chosen from the source is also passed to each emitted projectile.
			gameObject.layer = MightyGlobals.GetProjectileCollisionLayer(source);
			m_SourceId = source.GetCharacterId();
			m_SourceStats.Reset(source.GetCurrentStats());
			m_SourceSide = source.GetCharacterSide();
			m_SourceAttackingSide = source.GetCharacterAttackingSide();
		}
		
		public void SetEffect(ActionEffectLogic actionEffect)
		{
			m_ActionEffect = actionEffect;
		}
		
		public void StartSequence()
		{
			gameObject.SetActive(true);
			m_BehaviorTree.EnableBehavior();
			m_BehaviorTree.Start();
		}
		
		/// <summary>
		/// Bound to the tree's end event in Start.
		/// </summary>
		public void OnSequenceEnded()
		{
			Reset();
			m_BehaviorTree.DisableBehavior();
			gameObject.SetActive(false);
		}
	
		public void EmitProjectile(
			string	projectilePoolElement,
			float	lifeMax = 10.0f,
			float velocity = 100.0f,
			float angle = 0.0f
		)
		{
            // Takes a free projectile from the pool by name and gives it the effect and owner
            // data. It fires from the emitter's position with the emitter's world scale, turned
            // angle degrees about the emitter's own up axis.
            var element = MightyPoolManager.GetFreeElement<BaseProjectile>(projectilePoolElement);

			element.SetEffect(m_ActionEffect, m_SourceId, m_SourceStats, m_SourceSide, m_SourceAttackingSide);
            element.Emit(gameObject.layer,
			             transform.position,
			             transform.rotation * Quaternion.AngleAxis(angle, Vector3.up),
			             transform.lossyScale,
			             lifeMax, m_ProjectileAppearanceLife, velocity, 0.0f);
		}

		public void EmitProjectile(
			GameObject	projectilePoolElement,
			float		lifeMax = 10.0f,
			float		velocity = 100.0f,
			float		angle = 0.0f
		)
		{
			// Same as the string overload, except the pool is looked up by prefab.
			var element = MightyPoolManager.GetFreeElement<BaseProjectile>(projectilePoolElement);

			element.SetEffect(m_ActionEffect, m_SourceId, m_SourceStats, m_SourceSide, m_SourceAttackingSide);
			element.Emit(gameObject.layer,
			             transform.position,
			             transform.rotation * Quaternion.AngleAxis(angle, Vector3.up),
			             transform.lossyScale,
			             lifeMax, m_ProjectileAppearanceLife, velocity, 0.0f);
		}
	}
}
