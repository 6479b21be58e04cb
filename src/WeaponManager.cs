/*
 * Loads the weapon catalogue and the player's owned weapons from a web endpoint and submits weapon
 * purchases, each as a form POST carrying an action name and the login token. Requests are refused
 * until PlayerDataManager raises OnPlayerDataFetched, which also triggers the first fetch of both
 * lists. SendRequest parses each reply as a WeaponResponseData envelope, then parses its data part
 * again as a list of Weapon and replaces the matching list; a successful purchase starts a new
 * owned-weapons fetch. Each call runs its own coroutine, so overlapping fetches of the same list
 * keep whichever reply arrives last.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class Weapon
{
    [JsonProperty("weapon_id")]
    public int weaponId;
    [JsonProperty("weapon_name")]
    public string weapon_name;
    [JsonProperty("description")]
    public string description;
    [JsonProperty("price")]
    public float price;
    /// <summary>
    /// The damage value is read from the key Damage, capitalised unlike the other keys.
    /// </summary>
    [JsonProperty("Damage")]
    public float damage;
    [JsonProperty("fire_rate")]
    public float fire_rate;
    [JsonProperty("reload_time")]
    public float reload_time;
    [JsonProperty("weapon_range")]
    public float weapon_range;
    [JsonProperty("accuracy")]
    public float accuracy;
    [JsonProperty("weight")]
    public float weight;
}

[System.Serializable]
public class WeaponResponseData
{
    public bool success;
    public string message;
    /// <summary>
    /// Newtonsoft fills an object-typed member with a JSON token, so its ToString gives JSON text
    /// that SendRequest parses a second time.
    /// </summary>
    public object data;  // Using 'object' for flexibility
}

public class WeaponManager : MonoBehaviour
{
    public static WeaponManager Instance { get; private set; }

    [SerializeField]
    private string apiUrl = "https://games.example/crime-city/php/weapons.php";

    [SerializeField]
    private int purchaseWeaponId;
    [SerializeField]
    private List<Weapon> availableWeapons = new List<Weapon>();
    [SerializeField]
    private List<Weapon> ownedWeapons = new List<Weapon>();

    /// <summary>
    /// Only OnPlayerDataFetched sets this; nothing in this class sets it back to false.
    /// </summary>
    private bool isLoggedIn = false;

    private void Start()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

        IxroTro.LoginSystem.PlayerDataManager.Instance.OnPlayerDataFetched += OnPlayerDataFetched;
    }

    private void OnDestroy()
    {
        // Make sure to unsubscribe to avoid potential memory leaks
        if (IxroTro.LoginSystem.PlayerDataManager.Instance != null)
        {
            IxroTro.LoginSystem.PlayerDataManager.Instance.OnPlayerDataFetched -= OnPlayerDataFetched;
        }
    }

    // This method is called when player data is fetched
    private void OnPlayerDataFetched()
    {
        isLoggedIn = true;
        GetAvailableWeapons();
        GetOwnedWeapons();
    }

    public void PurchaseWeapon(int weaponId)
    {
        if (isLoggedIn)
        {
            StartCoroutine(SendRequest("purchaseWeapon", weaponId));
        }
        else
        {
            Debug.LogError("Player is not logged in. Cannot purchase weapon.");
        }
    }

    public void GetAvailableWeapons()
    {
        if (isLoggedIn)
        {
            StartCoroutine(SendRequest("getAvailableWeapons"));
        }
        else
        {
            Debug.LogError("Player is not logged in. Cannot retrieve available weapons.");
        }
    }

    public void GetOwnedWeapons()
    {
        if (isLoggedIn)
        {
            StartCoroutine(SendRequest("getOwnedWeapons"));
        }
        else
        {
            Debug.LogError("Player is not logged in. Cannot retrieve owned weapons.");
        }
    }

    private IEnumerator SendRequest(string action, int weaponId = 0)
    {
        // Create form-data
        WWWForm form = new WWWForm();
        form.AddField("action", action);
        // The token is read when each request is built, so a changed token applies to the next
        // request.
        form.AddField("token", IxroTro.LoginSystem.UserManager.Instance.Token);

        // The weaponId field is added only for purchases; other actions pass the default 0, which
        // is never sent.
        if (action == "purchaseWeapon")
        {
            form.AddField("weaponId", weaponId);
        }

        // Create a POST request using UnityWebRequest
        using (UnityWebRequest www = UnityWebRequest.Post(apiUrl, form))
        {
            www.downloadHandler = new DownloadHandlerBuffer();

            // Send the request and wait for a response
            yield return www.SendWebRequest();

            // The coroutine resumes once the request completes; result is Success only without
            // connection, protocol or data-processing errors, so an HTTP error status takes the
            // else branch.
            if (www.result == UnityWebRequest.Result.Success)
            {
                // Log the raw JSON response for debugging
                string jsonResponse = www.downloadHandler.text;
                Debug.Log("Received response JSON: " + jsonResponse);

                try
                {
                    // Parse the JSON response using Newtonsoft's JsonConvert to deserialize it into a C# object
                    WeaponResponseData data = JsonConvert.DeserializeObject<WeaponResponseData>(jsonResponse);

                    // A reply whose success is false is logged with its message and leaves both
                    // lists unchanged.
                    if (data.success)
                    {
                        if (action == "getAvailableWeapons")
                        {
                            // The whole list is replaced, not merged.
                            availableWeapons = JsonConvert.DeserializeObject<List<Weapon>>(data.data.ToString());
                            Debug.Log("Available weapons retrieved successfully.");
                        }
                        else if (action == "getOwnedWeapons")
                        {
                            ownedWeapons = JsonConvert.DeserializeObject<List<Weapon>>(data.data.ToString());
                            Debug.Log("Owned weapons retrieved successfully.");
                        }
                        else if (action == "purchaseWeapon")
                        {
                            Debug.Log("Weapon purchased successfully!");
                            // The owned list changes only when this second request returns, not
                            // here.
                            GetOwnedWeapons(); // Refresh owned weapons list
                        }
                    }
                    else
                    {
                        Debug.LogError("Request failed: " + data.message);
                    }
                }
                catch (JsonException e)
                {
                    // Only malformed JSON is caught here; the lists keep their previous contents.
                    Debug.LogError("JSON Parsing Error: " + e.Message);
                }
            }
            else
            {
                Debug.LogError("Error sending request: " + www.error);
                // Logs whatever body the server sent with the failure.
                Debug.LogError("Error response: " + www.downloadHandler.text);
            }
        }
    }
}
