// Stand-in for the car-physics asset's RCCP_Camera: a third-person vehicle camera that follows its
// target car from behind and above.
using UnityEngine;

public class RCCP_Camera : MonoBehaviour
{
    public bool TPSAutoFocus = true;
    public float TPSDistance = 6f;
    public float TPSHeight = 2f;

    public RCCP_CarController Target { get; private set; }

    public void SetTarget(RCCP_CarController player)
    {
        Target = player;
    }

    public void RemoveTarget()
    {
        Target = null;
    }

    private void LateUpdate()
    {
        if (Target == null)
        {
            return;
        }
        Transform target = Target.transform;
        transform.position = target.position - target.forward * TPSDistance + Vector3.up * TPSHeight;
        transform.rotation = Quaternion.LookRotation(target.position - transform.position);
    }
}
