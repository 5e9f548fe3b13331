using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// Receiver of the inputs dispatched by ControlManager. Positions are screen pixels and time
    /// stamps are real time in seconds; inputId stays the same from press to release.
    /// </summary>
    public interface IControllable
    {
        void NotifyInputPressed(int inputId, Vector2 position, float timeStamp);
        void NotifyInputHeld(int inputId, Vector2 position, float timeStamp);
        void NotifyInputMoved(int inputId, Vector2 position, float timeStamp);
        void NotifyInputReleased(int inputId, Vector2 position, float timeStamp);

        /// <summary>
        /// Forgets every input in progress; called when the controls get locked.
        /// </summary>
        void ResetInputs();
    }
}
