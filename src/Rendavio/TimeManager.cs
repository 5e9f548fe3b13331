using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// The two clocks of the game. Gameplay follows the scaled clock, so pausing (timeScale 0)
    /// or slowing the game stops or slows it; menus and HUD follow the real clock.
    /// </summary>
    public static class TimeManager
    {
        public static float GameDeltaTime
        {
            get { return Time.deltaTime; }
        }

        public static float GUIDeltaTime
        {
            get { return Time.unscaledDeltaTime; }
        }
    }
}
