// Stand-in for Unity Netcode for GameObjects' NetworkTransform. In one process every client sees
// the same Transform, so there is nothing to synchronize; what is left is the authority setting.
namespace Unity.Netcode.Components
{
    public class NetworkTransform : NetworkBehaviour
    {
        public enum AuthorityModes
        {
            Server
        }

        public AuthorityModes AuthorityMode;

        protected virtual void Awake()
        {
        }

        /// <summary>Whether the server (rather than the owner) moves this transform.</summary>
        protected virtual bool OnIsServerAuthoritative()
        {
            return AuthorityMode == AuthorityModes.Server;
        }
    }
}
