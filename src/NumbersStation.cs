using UnityEngine;
using System.Collections;


/// <summary>
/// Loops audio hints for the nearest generator that is not yet active: one clip per password digit,
/// then a sting.
/// </summary>
public class NumbersStation : MonoBehaviour
{
    public AudioClip[] clips;
    public AudioClip[] sting;
    private Transform player;
    /// <summary>
    /// Looked up only once in Start; generators spawned later are never added, and destroyed ones
    /// are skipped by the null check.
    /// </summary>
    GameObject[] generators;
    GameObject nearest;
    int i = 0;

    // Use this for initialization
    void Start()
    {
        player = GameObject.FindWithTag("Player").transform;
        generators = GameObject.FindGameObjectsWithTag("EnterPass");
        nearest = null;

        StartCoroutine("PlayNumber");
    }

    // Update is called once per frame
    void Update()
    {
        foreach (GameObject g in generators)
        {
            if (g != null)
            {
                // The first generator that is not null is taken, and an active one is replaced by
                // the next; later ones replace an inactive one only when they are both closer and
                // inactive. A new nearest is read from its first digit.
                if (nearest == null || nearest.GetComponent<ActivateGen>().activated)
                {
                    nearest = g;
                    i = 0;
                }
                else if ((g.transform.position - player.transform.position).sqrMagnitude <
                      (nearest.transform.position - player.transform.position).sqrMagnitude && 
                      !g.GetComponent<ActivateGen>().activated)
                {
                    nearest = g;
                    i = 0;
                }
            }
        }
    }

    private IEnumerator PlayNumber()
    {
        while (true)
        {

            if (nearest != null && !nearest.GetComponent<ActivateGen>().activated)
            {  
                // i runs from 0 to the password length, and the extra step plays the sting.
                if (i == nearest.GetComponent<ActivateGen>().password.Length)
                {
                    // Casting a float from 0 to 1.02 to int gives index 1 only for values of 1.0
                    // or more, so sting[0] plays nearly always; sting needs at least two entries.
                    GetComponent<AudioSource>().clip = sting[(int)Random.Range(0.0f, 1.02f)];
                }
                else
                {
                    GetComponent<AudioSource>().clip = clips[nearest.GetComponent<ActivateGen>().password[i]];
                }
                i = (i+1) % (nearest.GetComponent<ActivateGen>().password.Length+1);
                // Full volume within 15 units, falling as 15 / distance; at 30 units the volume is
                // 0.5.
                GetComponent<AudioSource>().volume = Mathf.Clamp01(15.0f/(Vector3.Distance(player.position, nearest.transform.position)));
                GetComponent<AudioSource>().Play();
                yield return new WaitForSeconds(GetComponent<AudioSource>().clip.length);
            }
            yield return new WaitForSeconds(0.1f);
        }
    }
}
