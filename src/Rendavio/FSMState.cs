namespace Rendavio
{
    /// <summary>
    /// One state of an FSM&lt;T&gt;. Every step does nothing by default, and a state with no
    /// GetNextState override never leaves on its own.
    /// </summary>
    public abstract class FSMState<T>
    {
        public virtual void Enter()
        {
        }

        public virtual void Exit()
        {
        }

        public virtual void ManualUpdate()
        {
        }

        /// <summary>
        /// Returns true and writes nextState to ask the machine to move on after this update.
        /// </summary>
        public virtual bool GetNextState(ref T nextState)
        {
            return false;
        }
    }
}
