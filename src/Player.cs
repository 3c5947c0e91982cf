/*
 * Handles the player being caught. Each frame it checks every object tagged Enemy, and an enemy in
 * range freezes movement, turns the player to face it and fades a canvas in. Once the fade is
 * full, the player is moved to startpos, speed is restored and the fade runs back out.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Characters.FirstPerson;

public class Player : MonoBehaviour 
{
  public CanvasGroup canvas;
  public float alpha;

  public Vector3 startpos;
  
  private bool restarting = false;
  /// <summary>
  /// Compared against squared distance, so enemies closer than about 3.16 units (the square root of
  /// 10) trigger a restart.
  /// </summary>
  private float dist = 10f;
  private GameObject killer;

  // Use this for initialization
  void Start ()
  {
    alpha = 0;
  }

  // Update is called once per frame
  void Update ()
  {
    if (restarting)
    {
      transform.LookAt(killer.transform.position);
      if (alpha < 1)
      {
        // Fades at one unit per second, so the catch sequence lasts about a second.
        alpha += Time.deltaTime;
      }
      else
      {
        // Execution falls through to the block below in the same frame, so fading out and enemy
        // checks resume at once from startpos.
        restarting = false;
        killer = null;
        transform.GetComponent<RigidbodyFirstPersonController>().movementSettings.ForwardSpeed = 20f;
        transform.GetComponent<RigidbodyFirstPersonController>().movementSettings.BackwardSpeed = 20f;
        transform.GetComponent<RigidbodyFirstPersonController>().movementSettings.StrafeSpeed = 20f;
        transform.position = startpos;
        transform.GetChild(0).rotation = Quaternion.Euler(0, 0, 0);
      }
    }

    if (!restarting)
    {
      if (alpha > 0)
      {
        alpha -= Time.deltaTime;
      }
      GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
      for (int i = 0; i < enemies.Length; i++)
      {
        if ((enemies[i].transform.position - transform.position).sqrMagnitude < dist)
        {
          // Several enemies in range in one frame each call Restart, so the last one becomes
          // killer.
          Restart(enemies[i]);   
        }
      }
    }
    
    canvas.alpha = alpha;
  }

  public void Restart(GameObject enemy)
  {
    restarting = true;

    killer = enemy;
    transform.GetComponent<RigidbodyFirstPersonController>().movementSettings.ForwardSpeed = 0f;
    transform.GetComponent<RigidbodyFirstPersonController>().movementSettings.BackwardSpeed = 0f;
    transform.GetComponent<RigidbodyFirstPersonController>().movementSettings.StrafeSpeed = 0f;
  }
}
