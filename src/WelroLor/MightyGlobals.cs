/*
 * Maps Unity physics layers to collision roles by parsing layer names once, when MightyGlobals is
 * first used. Layers 8 to 31 whose names start with "Physics" are split on '_'. The second part
 * picks the role, or marks a projectile layer whose role is in the third part. A third part of
 * "MinusProjectile" marks the environment variant without projectiles. The nested class keeps the
 * resulting layer indices, and the static methods forward to its single instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
	public static class MightyGlobals
	{
		public const string ACTION_NORM_TIME = "ActionNormTime";

		/// <summary>
		/// Built by the static initializer, which reads the layer names through
		/// LayerMask.LayerToName.
		/// </summary>
		static MightyCollisionLayers m_MightyCollisionLayers = new MightyCollisionLayers();

		class MightyCollisionLayers
		{
			/// <summary>
			/// Defining collision layer consts from the names in the Physics Layer Manager
			/// </summary>
			const string COLLISION_LAYER_BASE_NAME_PHYSICS = "Physics";
			const string COLLISION_LAYER_BASE_NAME_ENVIRONMENT = "Environment";
			const string COLLISION_LAYER_BASE_NAME_PLAYER = "Player";
			const string COLLISION_LAYER_BASE_NAME_ENEMY = "Enemy";
			const string COLLISION_LAYER_BASE_NAME_PROJECTILE = "Projectile";
			const string COLLISION_LAYER_BASE_NAME_MINUS_PROJECTILE = "MinusProjectile";

			/// <summary>
			/// This dictionary is used to get the collision type for a collision layer
			/// </summary>
			Dictionary<int, int> s_CollisionLayersToCollisionType;

			/// <summary>
			/// The dictionaries below are used to get the collision mask for a type of collision, eg. Player, Enemy
			/// </summary>
			private int[] s_CollisionTypeToBaseCollisionLayer = new int[(int)CollisionType.COUNT];
			/// <summary>
			/// Both arrays are indexed by CollisionType; an entry stays 0 when no layer matches
			/// that role.
			/// </summary>
			private int[] s_CollisionTypeToProjectileCollisionLayer = new int[(int)CollisionType.COUNT];

			int s_EnvironmentCollisionLayerMinusProjectileCollisionLayers;
			
			enum CollisionType
			{
				ENVIRONMENT,
				PLAYER,
				ENEMY,
				COUNT
			};

			public MightyCollisionLayers()
			{
				FillPhysicsLayerIndexConverter();
			}

			void FillPhysicsLayerIndexConverter()
			{
				s_CollisionLayersToCollisionType = new Dictionary<int, int>();

				// Starts at 8 because Unity reserves layers 0 to 7 as built-in layers.
				for (int i = 8; i <= 31; i++)
				{
					string layername = LayerMask.LayerToName(i);
					string[] splitterdataname = layername.Split('_');
					if (splitterdataname[0] != COLLISION_LAYER_BASE_NAME_PHYSICS)
					{
						continue;
					}
					// Example: "Physics_Player" makes that index the PLAYER base layer, while
					// "Physics_Projectile_Enemy" makes it the ENEMY projectile layer.
					if (splitterdataname[1] != COLLISION_LAYER_BASE_NAME_PROJECTILE)
					{
						CollisionType type = GetCollisionType(splitterdataname[1]);
						
	 					s_CollisionLayersToCollisionType.Add( i, (int)type );
						
						// A layer whose third part is "MinusProjectile" is still mapped to its
						// type but skips the base-layer table; a later such layer overwrites the
						// stored index.
						if( splitterdataname.Length > 2 && splitterdataname[2] == COLLISION_LAYER_BASE_NAME_MINUS_PROJECTILE)
						{
							s_EnvironmentCollisionLayerMinusProjectileCollisionLayers = i;
							continue;
						}
						// If two layers share a role, the higher index wins.
						s_CollisionTypeToBaseCollisionLayer[(int)type] = i;
					}
					else
					{
						CollisionType type = GetCollisionType(splitterdataname[2]);

						s_CollisionLayersToCollisionType.Add( i, (int)type );
						
						s_CollisionTypeToProjectileCollisionLayer[(int)type] = i;
					}
				}
			}

			CollisionType GetCollisionType(string collisionLayerNamePart)
			{
				if (collisionLayerNamePart == COLLISION_LAYER_BASE_NAME_ENVIRONMENT)
				{
					return CollisionType.ENVIRONMENT;
				}
				if (collisionLayerNamePart == COLLISION_LAYER_BASE_NAME_PLAYER)
				{
					return CollisionType.PLAYER;
				}
				if (collisionLayerNamePart == COLLISION_LAYER_BASE_NAME_ENEMY)
				{
					return CollisionType.ENEMY;
				}
				// for none player enemy call
				return CollisionType.ENVIRONMENT;
			}

			
			public int GetProjectileCollisionLayer(IMightyActionSource source)
			{
				switch (source.GetCharacterSide())
				{
					case TargetableSide.Human:
						return s_CollisionTypeToProjectileCollisionLayer[(int)CollisionType.PLAYER];
					case TargetableSide.Monster:
						return s_CollisionTypeToProjectileCollisionLayer[(int)CollisionType.ENEMY];
					default:
						// Sides other than Human and Monster use the environment entry.
						return s_CollisionTypeToProjectileCollisionLayer[(int)CollisionType.ENVIRONMENT];
				}
			}
			
			public int GetBaseCollisionLayer(TargetableSide source)
			{
				switch (source)
				{
					case TargetableSide.Human:
						return s_CollisionTypeToBaseCollisionLayer[(int)CollisionType.PLAYER];
					case TargetableSide.Monster:
						return s_CollisionTypeToBaseCollisionLayer[(int)CollisionType.ENEMY];
					default:
						return s_CollisionTypeToBaseCollisionLayer[(int)CollisionType.ENVIRONMENT];
				}
			}

			public int GetProjectileCollisionLayer(GameObject gameObject)
			{
				// The dictionary indexer throws KeyNotFoundException for an object whose layer is
				// not one of the mapped Physics layers.
				return s_CollisionTypeToProjectileCollisionLayer[s_CollisionLayersToCollisionType[gameObject.layer]];
			}

			public int GetEnvironmentCollisionLayer()
			{
				return s_CollisionTypeToBaseCollisionLayer[(int)CollisionType.ENVIRONMENT];
			}

			public int GetEnvironmentMinusProjectileCollisionLayer()
			{
				return s_EnvironmentCollisionLayerMinusProjectileCollisionLayers;
			}

			public int GetPlayerCollisionLayer()
			{
				return s_CollisionTypeToBaseCollisionLayer[(int)CollisionType.PLAYER];
			}

			public int GetEnemyCollisionLayer()
			{
				return s_CollisionTypeToBaseCollisionLayer[(int)CollisionType.ENEMY];
			}
		}

		public static int GetEnvironmentMinusProjectileCollisionLayer()
		{
			return m_MightyCollisionLayers.GetEnvironmentMinusProjectileCollisionLayer();
		}

		public static int GetEnvironmentCollisionLayer()
		{
			return m_MightyCollisionLayers.GetEnvironmentCollisionLayer();
		}

		public static int GetProjectileCollisionLayer(IMightyActionSource source)
		{
			return m_MightyCollisionLayers.GetProjectileCollisionLayer(source);
		}

		public static int GetBaseCollisionLayer(TargetableSide source)
		{
			return m_MightyCollisionLayers.GetBaseCollisionLayer(source);
		}
	}
}
