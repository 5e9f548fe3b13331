/*
 * Wraps a tutorial UI button that can be moved under another transform or a canvas and switched
 * between clickable and inert. Awake caches the Button, the CanvasGroup and the renderer of a
 * child particle system, then hides the particles, so a child ParticleSystem must exist. Activate
 * and Deactivate toggle raycast blocking on the group together with the particles. Detach returns
 * the button under the tutorial manager with its anchors stretched over the parent.
 */
using UnityEngine;
using UnityEngine.UI;



namespace WelroLor
{
  [RequireComponent(typeof(CanvasGroup))]
  [RequireComponent(typeof(Button))]
  public sealed class MightyTutorialButton : Rendavio.MonoBehaviourExtended
  {
    //Attributes.

    private Button m_button;
    private ParticleSystemRenderer m_buttonParticlesRenderer;
    private CanvasGroup m_canvasGroup;

    //References to others.

    public Button.ButtonClickedEvent ButtonClickedEvent
    {
      get { return m_button.onClick; }
    }

    //Main flow callbacks.

    void Awake()
    {
      m_button = GetComponent<Button>();

      m_canvasGroup = GetComponent<CanvasGroup>();

      ParticleSystem lButtonParticles = GetComponentInChildren<ParticleSystem>();
      m_buttonParticlesRenderer = lButtonParticles.gameObject.GetComponent<ParticleSystemRenderer>();
      m_buttonParticlesRenderer.enabled = false;
    }

    //Functions.

    public void Attach(Transform button)
    {
      // Passing false keeps the local position, scale and anchors rather than the world placement,
      // so the button lays out relative to its new parent.
      transform.SetParent(button, false);
    }

    public void AttachTo3D(Transform canvas, Vector2 anchorMin2D, Vector2 anchorMax2D)
    {
      // The cast requires the object to carry a RectTransform, as UI objects do; the anchors are
      // set before reparenting so the layout is computed against the canvas.
      RectTransform lSelfRectTransform = (RectTransform)transform;
      lSelfRectTransform.anchorMin = anchorMin2D;
      lSelfRectTransform.anchorMax = anchorMax2D;


      transform.SetParent(canvas, false);
    }

    public void Detach()
    {
      RectTransform lSelfRectTransform = (RectTransform)transform;
      lSelfRectTransform.anchorMin = new Vector2(0, 0);
      lSelfRectTransform.anchorMax = new Vector2(1, 1);

      transform.SetParent(MightyTutorialManager.Instance.transform, false);
    }

    public void Activate()
    {
      m_canvasGroup.blocksRaycasts = true;
      m_buttonParticlesRenderer.enabled = true;
    }

    public void Deactivate()
    {
      // With raycast blocking off, clicks pass through the group to whatever lies behind it.
      m_canvasGroup.blocksRaycasts = false;
      m_buttonParticlesRenderer.enabled = false;
    }
  }
}
