namespace FenmeVio.UniversalSeatingController
{
    /// <summary>
    /// A networked car controller: applies driving inputs to its car and passes them on to the clients.
    /// </summary>
    public interface IRCCP_NetworkCarController
    {
        void ApplyInputs(RCCP_Inputs inputs);

        void BroadcastInputsToClients(RCCP_Inputs inputs);
    }
}
