/*
 * Names of behavior tree variables looked up by the projectile emitter tasks.
 */
namespace WelroLor
{
    public static class ProjectileEmitterConst
    {
        public static class BehaviorTree
        {
			public static string LifeMaxReference = "LifeMaxReference";
			public static string ProjectilePrefabArray = "ProjectilePrefabs";
        }
    }
}
