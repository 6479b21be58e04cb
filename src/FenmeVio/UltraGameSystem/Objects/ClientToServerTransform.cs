using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Objects
{
    /// <summary>
    /// A transform a client moves (such as its aimed weapon): while owned, the owner sends its local
    /// pose to the server.
    /// </summary>
    public class ClientToServerTransform : NetworkBehaviour
    {
        public bool HasOwnership { get; set; }

        private void LateUpdate()
        {
            if (HasOwnership && !IsServer)
            {
                SendPoseRpc(transform.localPosition, transform.localRotation);
            }
        }

        [Rpc(SendTo.Server)]
        private void SendPoseRpc(Vector3 localPosition, Quaternion localRotation)
        {
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
        }
    }
}
