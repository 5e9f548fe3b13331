/*
 * Gives its game object one random uniform scale. Awake first forces the serialized minimum above
 * zero and the maximum up to at least the minimum. Start then calls RandomizeScale, which draws a
 * single factor from that range and applies it to all three axes.
 */
namespace Assets.Scripts.Tools.Tests
{
    using UnityEngine;

    public class RandomScaleBehaviour : MonoBehaviour
    {
        [Range(1f, 20f)]
        [HideInInspector]
        public float MinRandomScale;

        [Range(1f, 20f)]
        [HideInInspector]
        public float MaxRandomScale;

		private void Start()
		{
			this.RandomizeScale();
		}

        public void Awake()
        {
            if (this.MinRandomScale <= 0.0f)
            {
                this.MinRandomScale = 1.0f;
            }
            if (this.MaxRandomScale < this.MinRandomScale)
            {
                this.MaxRandomScale = this.MinRandomScale;
            }
        }

        public void RandomizeScale()
        {
            transform.localScale = GetRandomScale();
        }

        private Vector3 GetRandomScale()
        {
            // Both bounds are floored at 1, so the drawn factor never drops below 1.
            float randScale = Random.Range( Mathf.Max(this.MinRandomScale, 1.0f),
                                            Mathf.Max(this.MaxRandomScale, 1.0f));

            return new Vector3(randScale, randScale, randScale);
        }
    }
}
