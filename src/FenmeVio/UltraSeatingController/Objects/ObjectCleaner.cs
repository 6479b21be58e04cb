using UnityEngine;
using System.Collections.Generic;

namespace FenmeVio.UltraSeatingController.Objects
{
    /// <summary>
    /// Each time the object is re-enabled, children added after Awake are stripped so a reused
    /// object starts bare.
    /// </summary>
    public class ObjectCleaner : MonoBehaviour
    {
        private List<Transform> m_OriginalTransforms;

        private void Awake()
        {
            // Store off all of the child transforms. If one transforms gets added after startup then the object cleaner assumes the transform has been moved elsewhere.
            var tempTransforms = gameObject.GetComponentsInChildren<Transform>();
            // The root's own transform is included. Inactive children are not, so one inactive at
            // Awake and active later counts as added.
            m_OriginalTransforms = new List<Transform>(tempTransforms.Length);
            for (var i = 0; i < tempTransforms.Length; ++i)
            {
                m_OriginalTransforms.Add(tempTransforms[i]);
            }
        }

        private void OnEnable()
        {
            // Only active children are found here, so added children that are inactive survive.
            var children = GetComponentsInChildren<Transform>();
            for (var i = 0; i < children.Length; ++i)
            {
                // If the transform does not exist in the original array then remove it from the parent hierarchy.
                if (!m_OriginalTransforms.Contains(children[i]))
                {
                    // Detach now because Destroy only takes effect at the end of the frame.
                    children[i].SetParent(null);
                    // The exploded models will have a decal onto the ground. It should be faded rather than removed immediately.
                    var renderer = children[i].GetComponent<Renderer>();
                    // Reading renderer.material gives this renderer its own material copy before
                    // the alpha change.
                    if (renderer && renderer.name.Contains("Decal"))
                    {
                        var color = renderer.material.color;
                        color.a = 0;
                        renderer.material.color = color;
                    }
                    else
                    {
                        Destroy(children[i].gameObject);
                    }
                }
            }
        }
    }
}
