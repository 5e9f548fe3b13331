/*
 * Sends its pooled object back to the pool once m_timer seconds of game time have passed since
 * each checkout, counting down in Update.
 */
using Rendavio;
using UnityEngine;

public class ReturnToPoolAfterTime : PoolElement
{
    float m_remainingTime = 0;

    public float m_timer = 1f;

    public override void OnBackFromPool()
    {
        base.OnBackFromPool();
        m_remainingTime = m_timer;
    }


    private void Update()
    {
        m_remainingTime -= TimeManager.GameDeltaTime;

        if (m_remainingTime <= 0f)
        {
            ReturnToPool();
        }
    }
}
