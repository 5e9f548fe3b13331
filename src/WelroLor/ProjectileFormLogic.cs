/*
 * Fires an action's effect through projectiles. The constructor builds one inactive
 * ProjectileEmitter per logic from the shared base prefab. StartForm reinitializes it, binds it to
 * the source and the effect logic, and starts its sequence.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class ProjectileFormLogic : ActionFormLogic
    {
        static class ProjectileEmitterActionConst
        {
            public static string ProjectileEmitterInstanceName = "CharacterAction_ProjectileEmitter";
        }

        private ProjectileEmitter m_projectileEmitter;

        public ProjectileFormLogic(ProjectileForm form)
            : base(form)
        {
            // The emitter is parented under the entities manager, loaded with the form's sequence
            // and projectile prefabs, and kept inactive until StartForm.
            GameObject projectileEmitterPrefab = MightyDataManager.Instance.BaseProjectileEmitterPrefab;

            GameObject projectileEmitterInstance = (GameObject)GameObject.Instantiate(projectileEmitterPrefab);
            projectileEmitterInstance.transform.SetParent(SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.transform);
            m_projectileEmitter = projectileEmitterInstance.GetComponent<ProjectileEmitter>();
            m_projectileEmitter.InitializeSequence(form.m_ProjectileEmitterSequence, form.m_ProjectilePrefabs);
            m_projectileEmitter.gameObject.SetActive(false);
        }

        public override void CreateSpawnedPrefabPools()
        {
            var form = (ProjectileForm)m_form;

            // Null entries are logged and skipped; each prefab gets a pool of 5 that doubles when
            // empty.
            foreach (GameObject prefab in form.m_ProjectilePrefabs)
            {

                if (prefab == null)
                {
                    Debug.LogError("Projectile prefab is null for " + form.name);
                    continue;
                }
                WelroLor.MightyPoolManager._CreatePoolIfNeeded(prefab, null, PoolEmptyStrategy.Extend_Double, 5);
            }
        }
        public override void StartForm(IMightyActionSource src, WelroLor.ActionEffectLogic effect)
        {
            var form = (ProjectileForm)m_form;
            // Initialize runs before the owner data and effect are set, and the sequence starts
            // last; the same emitter is reused each time the action fires.
            m_projectileEmitter.Initialize();
            m_projectileEmitter.InheritOwnerCharacteristics(src, form.m_Attached, form.m_AttachmentOffsetFactor);
            m_projectileEmitter.SetEffect(effect);
            m_projectileEmitter.StartSequence();
        }

        public override void StartDecal(IMightyActionSource src, float animationDuration)
        {
        }

        public override void StopDecal()
        {
        }

        public override void Reset()
        {
        }
    }
}
