// Stand-in for the car-physics asset's RCCP_CarController and RCCP_WheelCollider: a car driven
// through its Rigidbody. While it can be controlled by the player (canControl, engine running, no
// external control) the device's inputs from RCCP_InputManager, or those its RCCP_Input was handed,
// accelerate it along its forward axis and steer it; speed is the forward speed in km/h.
using UnityEngine;

public class RCCP_CarController : MonoBehaviour
{
    public bool engineRunning;
    public bool canControl = true;
    public bool externalControl;

    [SerializeField] private float m_Acceleration = 8f;
    [SerializeField] private float m_SteerRate = 60f;

    private Rigidbody m_Rigid;

    private Rigidbody Rigid => m_Rigid != null ? m_Rigid : (m_Rigid = GetComponent<Rigidbody>());

    /// <summary>Forward speed in km/h (negative when reversing).</summary>
    public float speed => Rigid != null ? Vector3.Dot(Rigid.linearVelocity, transform.forward) * 3.6f : 0f;

    public RCCP_WheelCollider[] AllWheelColliders => GetComponentsInChildren<RCCP_WheelCollider>(true);

    public void StartEngine()
    {
        engineRunning = true;
    }

    public void KillEngine()
    {
        engineRunning = false;
    }

    private void FixedUpdate()
    {
        if (!canControl || !engineRunning || externalControl || Rigid == null)
        {
            return;
        }
        RCCP_Inputs inputs = TryGetComponent(out RCCP_Input input) && input.overriddenInputs != null ? input.overriddenInputs : RCCP_Singleton<RCCP_InputManager>.Instance.GetInputs();
        float dt = Time.fixedDeltaTime;
        float forward = Vector3.Dot(Rigid.linearVelocity, transform.forward) + (inputs.throttleInput - inputs.brakeInput) * m_Acceleration * dt;
        transform.rotation = transform.rotation * Quaternion.Euler(0f, inputs.steerInput * m_SteerRate * dt * Mathf.Clamp(forward, -1f, 1f), 0f);
        Rigid.linearVelocity = transform.forward * forward + Vector3.up * Rigid.linearVelocity.y;
    }
}

public class RCCP_WheelCollider : MonoBehaviour
{
    public WheelCollider WheelCollider => GetComponent<WheelCollider>();
}
