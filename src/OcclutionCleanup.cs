/*
 * Hides this object's children one per frame. Once it has more than 10 children, it walks them in
 * order forever, turning off each enabled child's Renderer and deactivating that child's own
 * children unless either is on layer 2.
 */
using System.Collections;
using UnityEngine;

public class OcclutionCleanup : MonoBehaviour
{
    private GameObject child;

    void Start()
    {
        StartCoroutine(cleanup());
    }

    IEnumerator cleanup()
    {
        yield return new WaitUntil(() => transform.childCount > 10);
        while(true)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                yield return new WaitForEndOfFrame();
                child = transform.GetChild(i).gameObject;

                // Every child is expected to carry a Renderer: for one without, GetComponent
                // returns null and reading enabled throws.
                Renderer childRend = child.GetComponent<Renderer>();
                if(childRend.enabled == true)
                {
                    childRend.enabled = false;
                    if (child.transform.childCount > 0 && child.layer != 2)
                    {
                        for (int j = 0; j < child.transform.childCount; j++)
                        {
                            if (child.transform.GetChild(j).gameObject.layer != 2)
                            {
                                child.transform.GetChild(j).gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
        }
    }
}
