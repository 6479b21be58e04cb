// Stand-in for the IxroTro sign-in services (UserManager, PlayerDataManager): scene components
// whose sign-in and player-data fetch the host performs. A sign-in keeps the session token the
// game's servers take; fetching the signed-in player's data raises OnPlayerDataFetched.
using System;
using UnityEngine;

namespace IxroTro.LoginSystem
{
    public class UserManager : MonoBehaviour
    {
        public static UserManager Instance { get; private set; }

        public string Token { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        public void SignIn(string token)
        {
            Token = token;
        }
    }

    public class PlayerDataManager : MonoBehaviour
    {
        public static PlayerDataManager Instance { get; private set; }

        public event Action OnPlayerDataFetched;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>Raises OnPlayerDataFetched once a player is signed in.</summary>
        public void FetchPlayerData()
        {
            if (UserManager.Instance == null || string.IsNullOrEmpty(UserManager.Instance.Token))
            {
                Debug.LogWarning("PlayerDataManager: no player is signed in.");
                return;
            }
            OnPlayerDataFetched?.Invoke();
        }
    }
}
