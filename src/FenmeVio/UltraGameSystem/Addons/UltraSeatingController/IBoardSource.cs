using System.Collections.Generic;
using FenmeVio.UltraGameSystem.CharacterController.Camera;
using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Addons.UltraSeatingController
{
    /// <summary>
    /// Something a character can board: its seats and the calls that take and leave them.
    /// </summary>
    public interface IBoardSource
    {
        ulong NetworkObjectId { get; }
        NetworkObject NetworkObject { get; }
        GameObject GameObject { get; }
        Transform Transform { get; }
        bool ClosestSeatEntry { get; }
        List<Seat> GetSeats { get; }

        bool GetEmptySeat(out int seatIndex);
        bool GetEmptySeat(Vector3 position, out int seatIndex);
        void TrySetDriverOwner(ulong clientId);
        void SetSeatActive(SeatChangeData data);
        void TryAddPlayerToList(ulong clientID);
        void TryRemovePlayerFromList(ulong clientID);
        void EnablePlayerCollision(GameObject character, bool enable, bool transmit);
        void EnableDisableVehicle(bool enable);
        void EnableDisableVehicleCam(int seatIndex, bool enable, bool enableRCCCam, bool isEntering, bool isExiting, CameraController cameraController);
        void OpenCloseDoor(Board board, int seatIndex);
    }
}
