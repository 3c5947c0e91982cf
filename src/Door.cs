/*
 * Slides two door panels apart when the player or any Enemy-tagged object comes within range, and
 * back together once none is in range. Update is a small state machine. While idle, it tests range
 * for opening (only when unlocked) or closing (whenever open), captures start and end positions,
 * and sets doorMoving. While moving, it eases the panels over totalTime, then snaps them into
 * place and flips open. locked is written from outside, for instance by GameMaster, and only
 * blocks opening.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
    public GameObject doorLeft;
    public GameObject doorRight;
    public bool locked = false;

    private bool open = false;
    private bool doorMoving = false;
    private float currentTime = 0f;
    private float totalTime = 0f;
    private Vector3 leftclose;
    private Vector3 rightclose;
    private Vector3 leftopen;
    private Vector3 rightopen;

    /// <summary>
    /// It is compared against squared distances, so the effective range is 10 units.
    /// </summary>
    private float leashDistance = 100f;

    // Start is called before the first frame update
    void Start()
    {
        open = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (!doorMoving)
        {
            // Locking is checked only here, so an open door still closes when nobody is near, even
            // if it has since been locked.
            if (!locked && !open)
            {
                GameObject player = GameObject.FindWithTag("Player"); //retrieve the player object
                GameObject[] enemyai = GameObject.FindGameObjectsWithTag("Enemy"); //retrieve the current enemy AI objects
                bool closeEnough = false;
                if ((player.transform.position - transform.position).sqrMagnitude < leashDistance) //check if player in range
                {
                    closeEnough = true;
                }
                for (int i = 0; i != enemyai.Length; ++i)
                {
                    if (!closeEnough)
                    {
                        if ((enemyai[i].transform.position - transform.position).sqrMagnitude < leashDistance) //check if enemy in range
                        {
                            closeEnough = true;
                        }
                    }
                }
                if (closeEnough)
                {
                    GetComponent<AudioSource>().Play();
                    // Closed positions are taken from where the panels stand now; the idle check
                    // ensures no animation is in progress.
                    leftclose = doorLeft.transform.position;
                    rightclose = doorRight.transform.position;
                    // The slide axis depends on exact yaw: precisely 0 degrees slides along world
                    // z, and any other rotation slides along world x, with the panels 7 units
                    // apart in opposite directions.
                    if (transform.rotation.eulerAngles.y == 0f)
                    {
                        leftopen = doorLeft.transform.position + new Vector3(0.0f, 0.0f, 7.0f);
                        rightopen = doorRight.transform.position - new Vector3(0.0f, 0.0f, 7.0f);
                    }
                    else
                    {
                        leftopen = doorLeft.transform.position + new Vector3(7.0f, 0.0f, 0.0f);
                        rightopen = doorRight.transform.position - new Vector3(7.0f, 0.0f, 0.0f);
                    }
                    doorMoving = true;
                    totalTime = 0.8f;
                    currentTime = 0f;
                }
            }

            // Door Closer
            if (open) //check it is open
            {
                // If the opening block above just started a move, open is still false, so this
                // closer is skipped and the new opening isn't reversed in the same frame.
                GameObject player = GameObject.FindWithTag("Player"); //retrieve the player object
                GameObject[] enemyai = GameObject.FindGameObjectsWithTag("Enemy"); //retrieve the current enemy AI objects
                bool closeEnough = false;
                if ((player.transform.position - transform.position).sqrMagnitude < leashDistance) //check if player in range
                {
                    closeEnough = true;
                }
                for (int i = 0; i != enemyai.Length; ++i)
                {
                    if (!closeEnough)
                    {
                        if ((enemyai[i].transform.position - transform.position).sqrMagnitude < leashDistance) //check if enemy in range
                        {
                            closeEnough = true;
                        }
                    }
                }
                if (!closeEnough)
                {
                    GetComponent<AudioSource>().Play();
                    doorMoving = true;
                    totalTime = 0.8f;
                    currentTime = 0f;
                }
            }
        }
        else
        {
            // Time accumulates only while moving and resets to 0 whenever a move starts.
            currentTime += Time.deltaTime;
            if (currentTime >= totalTime)
            {
                Debug.Log("closing: " + open);
                // open still holds the state from before this move, so true means the panels were
                // closing and snap to the closed positions.
                if (open)
                {
                    doorLeft.transform.position = leftclose;
                    doorRight.transform.position = rightclose;
                }
                else
                {
                    doorLeft.transform.position = leftopen;
                    doorRight.transform.position = rightopen;
                }
                doorMoving = false;
                open = !open;
            }
            else
            {
                if (open)
                {
                    // At 0.4 s of 0.8 s, t is 0.5 and the eased value is about 0.51, so the panels
                    // are roughly halfway.
                    doorLeft.transform.position = Vector3.Lerp(leftopen, leftclose, Easing.easing(Easing.SinInOut, currentTime / totalTime));
                    doorRight.transform.position = Vector3.Lerp(rightopen, rightclose, Easing.easing(Easing.SinInOut, currentTime / totalTime));
                }
                else
                {
                    doorLeft.transform.position = Vector3.Lerp(leftclose, leftopen, Easing.easing(Easing.SinInOut, currentTime / totalTime));
                    doorRight.transform.position = Vector3.Lerp(rightclose, rightopen, Easing.easing(Easing.SinInOut, currentTime / totalTime));
                }
            }
        }
    }
}
