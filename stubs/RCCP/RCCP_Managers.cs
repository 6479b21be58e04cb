// Stand-in for the car-physics asset's scene-wide singletons: RCCP_Singleton<T> (the scene's
// instance, created when there is none), RCCP_SceneManager (where the player's vehicle registers),
// RCCP_InputManager (the device: the host sets `inputs`), RCCP_Inputs, a car's RCCP_Input (which
// code may override), and the marker component RCCP_AI that the game only looks for.
using UnityEngine;

public class RCCP_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_Instance;

    public static T Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindFirstObjectByType<T>();
            }
            if (s_Instance == null)
            {
                s_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return s_Instance;
        }
    }
}

/// <summary>Nothing here reads the registered vehicle, so it is not kept.</summary>
public class RCCP_SceneManager : RCCP_Singleton<RCCP_SceneManager>
{
    public void RegisterPlayer(RCCP_CarController playerVehicle)
    {
    }

    public void DeRegisterPlayer()
    {
    }
}

public class RCCP_InputManager : RCCP_Singleton<RCCP_InputManager>
{
    /// <summary>The device's current inputs; the host sets them.</summary>
    public RCCP_Inputs inputs = new RCCP_Inputs();

    public RCCP_Inputs GetInputs()
    {
        return inputs;
    }
}

[System.Serializable]
public class RCCP_Inputs
{
    public float throttleInput;
    public float brakeInput;
    public float steerInput;
    public float handbrakeInput;
    public float clutchInput;
    public float nosInput;
}

/// <summary>A car's input: the device's, until code overrides them.</summary>
public class RCCP_Input : MonoBehaviour
{
    internal RCCP_Inputs overriddenInputs;

    public void OverrideInputs(RCCP_Inputs inputs)
    {
        overriddenInputs = inputs;
    }
}

public class RCCP_AI : MonoBehaviour
{
}
