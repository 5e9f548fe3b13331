/*
 * Holds the one CommandsReceiver this emitter talks to; it is null until registered, and each
 * registration replaces the previous one.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class CommandsEmitter : MonoBehaviourExtended
    {
        protected CommandsReceiver m_CommandsReceiver;

        public CommandsReceiver CommandsController
        {
            get { return m_CommandsReceiver; }
        }

        public void RegisterCommandsReceiver( CommandsReceiver commandsReceiver )
        {
            m_CommandsReceiver = commandsReceiver;
        }
    }
}
