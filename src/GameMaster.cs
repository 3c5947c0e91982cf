/*
 * Unlocks the exit door once every generator found by FindGen reports activated. FindGen must run
 * before any checks happen, and Reset clears the list so checking stops until FindGen runs again.
 */
using UnityEngine;

public class GameMaster : MonoBehaviour
{
    public GameObject[] generators;
    public GameObject exitDoor;

    private bool openDoor = false;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void FindGen()
    {
        generators = GameObject.FindGameObjectsWithTag("EnterPass");
    }

    public void Reset()
    {
        generators = null;
        openDoor = false;
    }

    // Update is called once per frame
    void Update()
    {
        // Once openDoor is true the check stops; an empty generator array leaves it false.
        if (generators != null && !openDoor)
        {
            Debug.Log("check gen");
            foreach (GameObject gen in generators)
            {
                if (gen.GetComponent<ActivateGen>().activated)
                {
                    openDoor = true;
                    Debug.Log("Hit");
                }
                else if (!gen.GetComponent<ActivateGen>().activated)
                {
                    // The first inactive generator ends the loop with false, so true survives only
                    // when all generators are active.
                    openDoor = false;
                    break;
                }
            }
        }
        if(exitDoor != null) exitDoor.GetComponent<Door>().locked = !openDoor;
    }
}
