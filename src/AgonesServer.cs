/*
 * Declares a Unity component that holds no fields and runs no code.
 */
using UnityEngine;

public class AgonesServer : MonoBehaviour
{

}
