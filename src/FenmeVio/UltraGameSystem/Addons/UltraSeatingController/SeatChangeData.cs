namespace FenmeVio.UltraGameSystem.Addons.UltraSeatingController
{
    /// <summary>
    /// A change of one seat: who takes it (ulong.MaxValue when it is left) and whether it is sent to the others.
    /// </summary>
    public struct SeatChangeData
    {
        public int SeatIndex;
        public ulong ClientId;
        public ulong ClientNetworkObjectID;
        public bool Transmit;
    }
}
