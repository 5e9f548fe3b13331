/*
 * Keeps the shields on a character and lowers incoming damage through them. Shield records come
 * from a static pool shared by every instance. Two indices split that pool into active records
 * below PoolReleaseIndex, records whose vfx is still ending up to PoolFreeIndex, and free records
 * after that. StartShield takes a record, sets its hit points and vfx, and recomputes the lowest
 * percentage reductions. ManualUpdate and the StopShields methods end shields by timer, by spent
 * hit points or on request. ApplyDamageReduction applies the percentage reduction, then unlimited
 * flat shields, then limited shields, and only the limited shields lose hit points.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// class handling shield response to damage, cast and end
namespace WelroLor
{
    public sealed class CharacterShieldComponent : CharacterGameComponent
    {
        #region Shield character data pooling
        /// <summary>
        /// One shield on one character. Records are reused from the pool, so StartShield resets
        /// every field.
        /// </summary>
        private sealed class CharacterShieldData
        {
            // Pooling Index
            public int                      IndexInPool;

            /// <summary>
            /// Seconds since the shield started, in game time.
            /// </summary>
            public float                    ShieldTimer;
            /// <summary>
            /// Damage the shield still absorbs. Only limited shields lose it.
            /// </summary>
            public float                    ShieldHp;
            public ushort SourceId;
            public ShieldEffectData ShieldEffectData;
            public UnregisterShieldTargetable UnregisterDelegate;
            public Rendavio.PoolElement ShieldVfxInstance;
            public ComposedVfx ShieldVfxComponent;
        }
        List<CharacterShieldData> m_shields;
        /// <summary>
        /// Static, so records and their index ranges are shared by every character's component.
        /// </summary>
        static List<CharacterShieldData> Pool = new List<CharacterShieldData>();

        /// <summary>
        /// Records at or above PoolReleaseIndex and below PoolFreeIndex are waiting for their vfx
        /// to finish. Records at PoolFreeIndex and above are free.
        /// </summary>
        static int PoolReleaseIndex = 0;
        static int PoolFreeIndex = 0;

        static CharacterShieldData GetCharacterShieldData()
        {
            // A free record exists, so it is moved into the active range and no allocation
            // happens.
            if (PoolFreeIndex < Pool.Count) { return Pool_FreeToActive(); }
            // Could use : Pool.Count == PoolFreeIndex, but since Pool may be > than actual max number of concurrent instances, we should change this
            // Allocate
            int count = 2;
            Pool.Capacity += count;
            for (int i = 0; i < 2; i++)
            {
                CharacterShieldData data = new CharacterShieldData();
                // -- Index
                data.IndexInPool = PoolFreeIndex + i;

                // Here PoolFreeIndex equals Pool.Count, so each new record's IndexInPool matches
                // its position.
                Pool.Add(data);
            }

            return Pool_FreeToActive();
        }

        /// <summary>
        /// Swaps the first free record to the end of the active range, then advances both
        /// indices.
        /// </summary>
        static CharacterShieldData Pool_FreeToActive()
        {
            int freeIndex = PoolFreeIndex;
            // When no record is waiting on its vfx, the first free record is already at the end of
            // the active range. For example, release 2 and free 4 swap the records at 4 and 2,
            // both indices become 3 and 5, and Pool[2] is returned.
            if (freeIndex > PoolReleaseIndex)
            {
                Swap(Pool, freeIndex, PoolReleaseIndex);
            }

            ++PoolFreeIndex;
            ++PoolReleaseIndex;

            return Pool[PoolReleaseIndex - 1];
        }

        static void Pool_ActiveToRelease(CharacterShieldData characterShieldData)
        {
            // Shrinks the active range by one. Swapping the record with the last active one keeps
            // the active records contiguous and makes this one the first releasing record.
            PoolReleaseIndex = Mathf.Max(0, PoolReleaseIndex - 1);
            if (characterShieldData.IndexInPool < PoolReleaseIndex)
            {
                Swap(Pool, characterShieldData.IndexInPool, PoolReleaseIndex);
            }
        }

        static void Pool_ReleaseToFree(CharacterShieldData characterShieldData)
        {
            // Shrinks the releasing range the same way, so the record lands at PoolFreeIndex as
            // the first free record.
            PoolFreeIndex = Mathf.Max(0, PoolFreeIndex - 1);
            if (characterShieldData.IndexInPool < PoolFreeIndex)
            {
                Swap(Pool, characterShieldData.IndexInPool, PoolFreeIndex);
            }
        }

        /// <summary>
        /// Used for shields without vfx, which have nothing to wait for.
        /// </summary>
        static void Pool_ActiveToFree(CharacterShieldData characterShieldData)
        {
            Pool_ActiveToRelease(characterShieldData);
            Pool_ReleaseToFree(characterShieldData);
        }

        static void Swap(IList<CharacterShieldData> list, int indexA, int indexB)
        {
            CharacterShieldData temp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = temp;

            // Every pool move relies on IndexInPool matching the record's position, so both
            // swapped records are updated.
            list[indexA].IndexInPool = indexA;
            list[indexB].IndexInPool = indexB;
        }
        #endregion Shield character data pooling

        /// <summary>
        /// Set by OnCastShield and called only by Reset.
        /// </summary>
        StopShield m_stopShieldDelegate;
        /// <summary>
        /// MaxValue means no percentage shield; ApplyDamageReduction ignores any value above 1.
        /// </summary>
        float m_physicalDamageReduction = float.MaxValue;
        float m_magicalDamageReduction = float.MaxValue;
        /// <summary>
        /// Created once in the constructor and handed to each ending shield vfx as its completion
        /// callback.
        /// </summary>
        ComposedVFXCompleteFunc m_shieldCosmeticDelegate;

        public CharacterShieldComponent(GameCharacter character) : base(character)
        {
            m_shields = new List<CharacterShieldData>();
            m_shieldCosmeticDelegate = RemoveShieldCosmetics;
        }

        /// <summary>
        /// Calls the cast delegate before stopping every shield; the delegate stays stored
        /// afterwards.
        /// </summary>
        public void Reset()
        {
            if (m_stopShieldDelegate != null)
            {
                m_stopShieldDelegate();
            }
            StopShields();
        }

        public void ManualUpdate()
        {
            // Count stays the same thru the loop
            int shieldCount = m_shields.Count;
            for (int i = shieldCount - 1; i >= 0; --i)
            {
                CharacterShieldData shieldData = m_shields[i];
                shieldData.ShieldTimer += Rendavio.TimeManager.GameDeltaTime;
                // A limited shield with exactly 0 hit points is stopped. ApplyDamageReduction
                // subtracts at most the remaining hit points, so the value reaches exactly 0.
                if (shieldData.ShieldTimer > shieldData.ShieldEffectData.m_Duration
                    || (shieldData.ShieldEffectData.m_IsLimited && shieldData.ShieldHp == 0))
                {
                    StopShield(i);
                }
            }
        }

        public void OnCastShield(StopShield stopShieldDelegate)
        {
            m_stopShieldDelegate = stopShieldDelegate;
        }

        public void StartShields(ShieldData shieldData, ushort sourceId, UnregisterShieldTargetable unregisterTargetableDelegate)
        {
            for (int i = shieldData.m_EffectsData.Count, j = 0; j < i; j++)
            {
                StartShield(shieldData.m_EffectsData[j], sourceId, unregisterTargetableDelegate);
            }
        }

        public void StartShield(ShieldEffectData shield, ushort sourceId, UnregisterShieldTargetable unregisterTargetableDelegate)
        {
            // Create shield data and store it
            CharacterShieldData characterShieldData = GetCharacterShieldData();

            characterShieldData.ShieldTimer = 0.0f;
            // DamagePercentage shields keep 0 here. For HpPercentage, 0.2 with base HP 500 gives
            // 100.
            characterShieldData.ShieldHp = 0.0f;
            characterShieldData.ShieldEffectData = shield;
            characterShieldData.SourceId = sourceId;
            characterShieldData.UnregisterDelegate = unregisterTargetableDelegate;
            characterShieldData.ShieldVfxInstance = null;
            characterShieldData.ShieldVfxComponent = null;
            switch (shield.m_OffenseReductionType)
            {
                case OffenseReductionType.DamageAmount:
                    characterShieldData.ShieldHp = shield.m_OffenseReduction;
                    break;
                case OffenseReductionType.HpPercentage:
                    characterShieldData.ShieldHp = shield.m_OffenseReduction * character.BaseStats.HP;
                    break;
            }

            m_shields.Add(characterShieldData);
            // Recomputed after the add so the new shield's percentage counts at once.
            ComputeDamageReductions();

            // Start vfx
            if (shield.m_VfxPrefab)
            {
                // Fills the record's vfx fields; StopShield later checks them to choose between
                // the release and free paths.
                character.AttachVfx<ComposedVfx>(shield.m_VfxPrefab, shield.m_VfxAttachmentOffsetFactor, out characterShieldData.ShieldVfxInstance, out characterShieldData.ShieldVfxComponent);
                characterShieldData.ShieldVfxComponent.ActivateVFX();
            }
        }

        /// <summary>
        /// A shield stops when both the effect data and the source match. The break stops each
        /// shield at most once, and the backwards walk keeps indices valid.
        /// </summary>
        public void StopShields(ShieldData shieldData, ushort sourceId)
        {
            for (int i = m_shields.Count - 1; i >= 0; --i)
            {
                CharacterShieldData shield = m_shields[i];
                for (int j = 0; j < shieldData.m_EffectsData.Count; j++)
                {
                    ShieldEffectData data = shieldData.m_EffectsData[j];

                    if (shield.ShieldEffectData == data && shield.SourceId == sourceId)
                    {
                        StopShield(i);
                        break;
                    }
                }
            }
        }

        public void StopShields()
        {
            int shieldCount = m_shields.Count;
            for (int i = shieldCount - 1; i >= 0; --i)
            {
                StopShield(i);
            }
        }

        /// <summary>
        /// Removes the record first, then calls its unregister delegate only if no remaining shield
        /// uses the same delegate, so the caster is told once after its last shield ends.
        /// </summary>
        public void StopShield(int shieldIndex)
        {
            CharacterShieldData shieldData = m_shields[shieldIndex];
            m_shields.RemoveAt(shieldIndex);

            // Unregister from the effect caster first
            bool isLastShieldFromDelegate = true;
            for (int i = 0; i < m_shields.Count; i++)
            {
                CharacterShieldData cs = m_shields[i];
                if (cs.UnregisterDelegate == shieldData.UnregisterDelegate)
                {
                    isLastShieldFromDelegate = false;
                    break;
                }
            }

            if (isLastShieldFromDelegate)
            {
                shieldData.UnregisterDelegate();
            }

            // Then update damage reduction and cosmetic
            ComputeDamageReductions();

            // A shield with vfx stays in the releasing range until the vfx completion callback
            // frees it. Without vfx, the record goes straight back to free.
            if (shieldData.ShieldVfxInstance != null)
            {
                Pool_ActiveToRelease(shieldData);
                shieldData.ShieldVfxComponent.SetCompletionDelegate(m_shieldCosmeticDelegate);
                shieldData.ShieldVfxComponent.EndVfx();
            }
            else
            {
                Pool_ActiveToFree(shieldData);
            }
        }

        void RemoveShieldCosmetics(ComposedVfx completedVfx)
        {
            if (completedVfx == null)
            {
                return;
            }

            // Searches the shared releasing range from the top for the record that owns the
            // finished vfx.
            for (int i = PoolFreeIndex - 1; i >= PoolReleaseIndex; i--)
            {
                CharacterShieldData characterShieldData = Pool[i];

                if (characterShieldData.ShieldVfxComponent != completedVfx)
                {
                    continue;
                }

                // The record is freed before detaching. Its fields stay readable because they are
                // only reset when the record is reused.
                Pool_ReleaseToFree(characterShieldData);
                character.DetachVfx(characterShieldData.ShieldVfxInstance, characterShieldData.ShieldVfxComponent);
                break;
            }
        }

        void ComputeDamageReductions()
        {
            ComputePhysicalDamageReduction();
            ComputeMagicalDamageReduction();
        }

        void ComputePhysicalDamageReduction()
        {
            ComputeDamageReduction(ActionEffectTypes.Physical, ref m_physicalDamageReduction);
        }

        void ComputeMagicalDamageReduction()
        {
            ComputeDamageReduction(ActionEffectTypes.Magical, ref m_magicalDamageReduction);
        }

        /// <summary>
        /// Keeps the lowest m_OffenseReduction among unlimited shields of this offense type,
        /// whatever their reduction type. For example, 0.7 and 0.5 give 0.5, and no match leaves
        /// MaxValue.
        /// </summary>
        void ComputeDamageReduction(ActionEffectTypes actionEffectType, ref float damageReduction)
        {
            damageReduction = float.MaxValue;
            for (int i = m_shields.Count, j = 0; j < i; j++)
            {
                ShieldEffectData shieldEffectData = m_shields[j].ShieldEffectData;
                float value = m_shields[j].ShieldEffectData.m_OffenseReduction;

                if (!shieldEffectData.m_IsLimited && shieldEffectData.m_OffenseType == actionEffectType)
                {
                    if (value < damageReduction)
                    {
                        damageReduction = value;
                    }
                }
            }
        }

        public float ApplyDamageReduction(ActionEffectTypes actionEffectType, float damage)
        {
            // Magical damage uses the magical value, and every other type uses the physical one.
            // For example, 100 damage with 0.5 becomes 50, while any value above 1 leaves damage
            // unchanged.
            float damageReduction = m_physicalDamageReduction;
            if (actionEffectType == ActionEffectTypes.Magical)
            {
                damageReduction = m_magicalDamageReduction;
            }
            if (damageReduction <= 1.0f)
            {
                damage *= damageReduction;
            }

            // Other shields
            int shieldCount = m_shields.Count;
            for (int i = shieldCount - 1; i >= 0; --i)
            {
                CharacterShieldData shieldData = m_shields[i];
                // Unlimited flat shields take their hit points off the damage without losing any:
                // 50 damage against 30 hit points leaves 20.
                if (!shieldData.ShieldEffectData.m_IsLimited
                    && shieldData.ShieldEffectData.m_OffenseReductionType != OffenseReductionType.DamagePercentage
                    && shieldData.ShieldEffectData.m_OffenseType == actionEffectType)
                {
                    damageReduction = Mathf.Min(damage, shieldData.ShieldHp);
                    damage -= damageReduction;
                }
            }

            // Parse limited shields (HP)
            for (int i = shieldCount - 1; i >= 0; --i)
            {
                CharacterShieldData shieldData = m_shields[i];
                // Limited shields absorb and lose hit points: 30 hit points against 50 damage
                // leaves 20 damage and 0 hit points, and ManualUpdate then stops the shield.
                if (shieldData.ShieldEffectData.m_IsLimited && shieldData.ShieldEffectData.m_OffenseType == actionEffectType)
                {
                    damageReduction = Mathf.Min(damage, shieldData.ShieldHp);
                    damage -= damageReduction;
                    shieldData.ShieldHp -= damageReduction;
                }
            }


            // Clamped so the caller never receives negative damage.
            return Mathf.Max(0.0f, damage);
        }

    }
}
