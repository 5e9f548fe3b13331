/*
 * Draws a yellow sphere at the object's position and a wire box around its Renderer's world
 * bounds; _bIsSelected shows both without selection too.
 */
using UnityEngine;

public class DisplayBounds : MonoBehaviour {
  public bool _bIsSelected = true;
  
  void OnDrawGizmos() {
    if (_bIsSelected)
    {
       OnDrawGizmosSelected();
    }
  }
    
  void OnDrawGizmosSelected() 
  {
    Gizmos.color = Color.yellow;
    Gizmos.DrawSphere(transform.position, 0.1f);
    
    Renderer r = GetComponent<Renderer>();
    if (r != null)
    {
      Gizmos.DrawWireCube(r.bounds.center, r.bounds.size);
    }
  }
}
