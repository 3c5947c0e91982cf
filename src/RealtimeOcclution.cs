/*
 * Makes hidden objects visible once the camera's rays hit them. Each frame it casts a grid of rays
 * and enables the renderer and children of any hit object whose renderer is off. Nothing here
 * disables them again.
 */
using UnityEngine;

public class RealtimeOcclution : MonoBehaviour
{
  public int maxDistance;

  public int samplesX = 10;
  public int samplesY = 10;

  Camera cam;
  Transform hitTransform;
  
  private void Awake()
  {
    cam = GetComponent<Camera>();
  }
	
  // Update is called once per frame
  private void Update ()
  {
    for (int x = 0; x < samplesX; x++)
    {
      for (int y = 0; y < samplesY; y++)
      {
        // Viewport coordinates run from 0 to (samples-1)/samples, for example 0 to 0.9 with 10
        // samples, so the right and top edges are never sampled.
        Ray ray = cam.ViewportPointToRay(new Vector3((float)x / samplesX, (float)y / samplesY, 0));
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit))
        {
          hitTransform = hit.transform;
          if (hitTransform.gameObject.GetComponent<Renderer>() != null && !hitTransform.gameObject.GetComponent<Renderer>().enabled)
          {
            hitTransform.gameObject.GetComponent<Renderer>().enabled = true;
        
            if (hitTransform.childCount > 0)
            {
              for (int i = 0; i < hitTransform.childCount; i++)
              {
                hitTransform.GetChild(i).gameObject.SetActive(true);
              }
            }
          }
        }
      }
    }
  }
}
