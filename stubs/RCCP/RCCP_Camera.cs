// Stand-in for the car-physics asset's RCCP_Camera: the third-person vehicle camera, which holds its
// target car and auto-focus setting (nothing here reads where it looks from).
using UnityEngine;

public class RCCP_Camera : MonoBehaviour
{
    public bool TPSAutoFocus = true;

    public RCCP_CarController Target { get; private set; }

    public void SetTarget(RCCP_CarController player)
    {
        Target = player;
    }

    public void RemoveTarget()
    {
        Target = null;
    }
}
