namespace Rendavio
{
    /// <summary>
    /// Receives the animation events that AnimationEventForwarder passes on.
    /// </summary>
    public interface IAnimationEventListener
    {
        void OnAnimationEvent(string eventName);
    }
}
