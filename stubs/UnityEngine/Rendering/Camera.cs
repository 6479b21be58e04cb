// Stand-in for the Unity engine's Camera and AudioListener: the components a view and a listener sit
// on (the view's pose is its transform).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
    }

    public class AudioListener : Behaviour
    {
    }
}
