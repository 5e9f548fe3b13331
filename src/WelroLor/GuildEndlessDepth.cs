/*
 * Holds the depth section's button and points text; GuildEndlessMenu attaches the button's click
 * handler.
 */
using UnityEngine;
using UnityEngine.UI;

using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;

namespace WelroLor
{
    public class GuildEndlessDepth : MonoBehaviour
    {
        public Button GoToDepthButton;
        public Text CollectedPointText;
    }
}
