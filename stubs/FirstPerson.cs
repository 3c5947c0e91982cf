// Stand-in for Unity's Standard Assets (the rigid-body first-person controller), written from what
// the scripts call: no mouse look, the cursor lock is kept for the host to read.
using System;
using UnityEngine;

namespace UnityStandardAssets.Characters.FirstPerson
{
    public class RigidbodyFirstPersonController : MonoBehaviour
    {
        public MovementSettings movementSettings = new MovementSettings();
        public MouseLook mouseLook = new MouseLook();

        /// <summary>Sets the body's velocity from the held W/S/A/D keys, zero when none is held.</summary>
        void Update()
        {
            float ahead = 0, aside = 0;
            if (Input.GetKey(KeyCode.W)) ahead += movementSettings.ForwardSpeed;
            if (Input.GetKey(KeyCode.S)) ahead -= movementSettings.BackwardSpeed;
            if (Input.GetKey(KeyCode.D)) aside += movementSettings.StrafeSpeed;
            if (Input.GetKey(KeyCode.A)) aside -= movementSettings.StrafeSpeed;
            GetComponent<Rigidbody>().velocity = transform.forward * ahead + transform.right * aside;
        }

        [Serializable]
        public class MovementSettings
        {
            public float ForwardSpeed = 8f;
            public float BackwardSpeed = 4f;
            public float StrafeSpeed = 4f;
        }
    }

    [Serializable]
    public class MouseLook
    {
        public void SetCursorLock(bool value) => Engine.cursorLocked = value;
    }
}
