using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    public float acceleration;
    public Renderer motionVectorRenderer;

    Rigidbody m_Rigidbody;

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // Unity caps angular velocity at 7 rad/s by default. Raising the cap lets the wheel spin
        // fast enough to reach the clamp below.
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {
        // Accelerate
        if (Input.GetKey(KeyCode.UpArrow))
        {
            // Up arrow spins the wheel negatively around local x. The speed below negates it, so
            // this direction reads as positive.
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }

        // Pass the angular velocity to the motion vector renderer - not something you
        // would usually do but here we need a way to tweak it easily at runtime
        
        // Note : the material is using the .x component of the angular velocity. This is
        // fairly arbitrary and might need to be changed to suit your setup - in any case
        // you'll need to eventually bypass the material property block and camera motion
        // vector reset (_TargetVelocity and _MotionAmount) by setting the following
        // variables from C#/script per wheel or vehicle.
        float speed = -m_Rigidbody.angularVelocity.x / 100f;

        // Example: angularVelocity.x = -40 gives a speed of 0.4, which is clamped to 0.25. Reading
        // renderer.material gives this renderer its own material instance.
        if (motionVectorRenderer)
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(speed, -0.25f, 0.25f));
    }

    static class Uniforms
    {
        /// <summary>
        /// Property ID looked up once, instead of hashing the name every frame.
        /// </summary>
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }
}
