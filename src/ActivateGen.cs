/*
 * Runs a keypad-locked generator. Inside the trigger, E opens a code panel; a correct code lights
 * the generator and starts its audio, and a wrong one knocks the player back. Start makes a
 * per-instance copy of genMat with emission off and rolls a random digit code. SetEnteredPassword
 * must copy the input field's text before OnPasswordEntered compares it. Child order is fixed:
 * child 0 is the keypad UI and child 1 the E prompt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityStandardAssets.Characters.FirstPerson;

public class ActivateGen : MonoBehaviour
{
    public bool activated = false;
    public GameObject keyUI;
    public GameObject eUI;
    public int[] password;
    public int passwordLength = 6;
    public string enteredPassword;
    public Material genMat;
    public MeshRenderer rend;

    private bool interactable = false;
    private Material thisMat;

    private void Awake()
    {
        keyUI = transform.GetChild(0).gameObject;
        eUI = transform.GetChild(1).gameObject;
    }
    // Start is called before the first frame update
    void Start()
    {
        keyUI.SetActive(false);
        activated = false;

        // The copy keeps the emission change on this generator only, rather than on every renderer
        // that uses genMat.
        thisMat = new Material(genMat);
        thisMat.DisableKeyword("_EMISSION");
        rend.material = thisMat;

        password = new int[passwordLength];
        for (int i = 0; i < passwordLength; i++)
        {
            // The int overload excludes the upper bound, so each digit is 0 to 8.
            password[i] = Random.Range(0, 9);
        }
    }

    private void OnTriggerEnter(Collider col)
    {
        interactable = true;
        eUI.SetActive(true);
    }

    private void OnTriggerExit(Collider col)
    {
        interactable = false;
        DisableKeyUI();
        eUI.SetActive(false);
    }

    private void ToggleKeyUI()
    {
        // The prompt and the cursor lock follow the keypad's new state: an open keypad hides the
        // prompt and unlocks the cursor.
        keyUI.SetActive(!keyUI.activeSelf);
        eUI.SetActive(!keyUI.activeSelf);
        FindObjectOfType<RigidbodyFirstPersonController>().mouseLook.SetCursorLock(!keyUI.activeSelf);
    }

    private void DisableKeyUI()
    {
        keyUI.SetActive(false);
        eUI.SetActive(false);
        FindObjectOfType<RigidbodyFirstPersonController>().mouseLook.SetCursorLock(true);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown("e") && interactable && !activated)
        {
            ToggleKeyUI();
        }
    }

    public void SetEnteredPassword()
    {
        enteredPassword = keyUI.GetComponentInChildren<InputField>().text;
    }

    public void OnPasswordEntered()
    {
        // Digits are joined without separators, e.g. {3,0,8,1,1,5} becomes "308115", to match the
        // typed text.
        string fullPassword = string.Empty;
        foreach (int i in password)
        {
            fullPassword += i.ToString();
        }
    
        if(enteredPassword == fullPassword)
        {
            activated = true;
            thisMat.EnableKeyword("_EMISSION");
            GetComponent<AudioSource>().enabled = true;
            DisableKeyUI();
        }
        else
        {
            Debug.Log(fullPassword);
            StartCoroutine("Knockback");
        }
    }

    public IEnumerator Knockback()
    {
        // The controller is off for 0.5 seconds so its movement doesn't cancel the push, which
        // points back and left along this generator's axes.
        GameObject.FindWithTag("Player").GetComponent<RigidbodyFirstPersonController>().enabled = false;
        GameObject.FindWithTag("Player").GetComponent<Rigidbody>().AddForce(this.transform.right * -10000 + this.transform.forward * -10000);
        yield return new WaitForSeconds(0.5f);
        GameObject.FindWithTag("Player").GetComponent<RigidbodyFirstPersonController>().enabled = true;
    }
}
