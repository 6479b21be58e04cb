// Stand-in for the game's weapons server (the weapons.php WeaponManager posts to): a small HTTP
// server on 127.0.0.1 that answers form posts (action, token, weaponId) with JSON
// {success, message, data} from an in-memory catalogue and each signed-in player's owned weapons.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace WeaponsServer
{
    /// <summary>A catalogue entry, with the JSON names the game's Weapon class reads.</summary>
    public class WeaponEntry
    {
        [JsonProperty("weapon_id")] public int Id;
        [JsonProperty("weapon_name")] public string Name;
        [JsonProperty("description")] public string Description;
        [JsonProperty("price")] public float Price;
        [JsonProperty("Damage")] public float Damage;
        [JsonProperty("fire_rate")] public float FireRate;
        [JsonProperty("reload_time")] public float ReloadTime;
        [JsonProperty("weapon_range")] public float Range;
        [JsonProperty("accuracy")] public float Accuracy;
        [JsonProperty("weight")] public float Weight;
    }

    public class WeaponsHttpServer
    {
        /// <summary>A small catalogue: pistol, rifle, shotgun.</summary>
        private readonly List<WeaponEntry> m_Catalogue = new List<WeaponEntry>
        {
            new WeaponEntry { Id = 1, Name = "Pistol", Description = "Sidearm", Price = 100, Damage = 20, FireRate = 3, ReloadTime = 1.2f, Range = 50, Accuracy = 0.8f, Weight = 1 },
            new WeaponEntry { Id = 2, Name = "Rifle", Description = "Automatic rifle", Price = 500, Damage = 30, FireRate = 10, ReloadTime = 2, Range = 150, Accuracy = 0.7f, Weight = 4 },
            new WeaponEntry { Id = 3, Name = "Shotgun", Description = "Pump shotgun", Price = 350, Damage = 60, FireRate = 1, ReloadTime = 3, Range = 20, Accuracy = 0.5f, Weight = 3.5f },
        };
        private readonly Dictionary<string, List<WeaponEntry>> m_Owned = new Dictionary<string, List<WeaponEntry>>();
        private readonly object m_Lock = new object();
        private HttpListener m_Listener;

        /// <summary>Registers a signed-in player's session token, owning nothing yet.</summary>
        public void AddPlayer(string token)
        {
            lock (m_Lock)
            {
                m_Owned[token] = new List<WeaponEntry>();
            }
        }

        /// <summary>Starts listening on a free loopback port; returns the endpoint URL.</summary>
        public string Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string prefix = "http://127.0.0.1:" + port + "/";
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(prefix);
            m_Listener.Start();
            Task.Run(Serve);
            return prefix + "weapons.php";
        }

        public void Stop()
        {
            m_Listener?.Close();
            m_Listener = null;
        }

        private async Task Serve()
        {
            HttpListener listener = m_Listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(Handle(ParseForm(body)));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private static Dictionary<string, string> ParseForm(string body)
        {
            var fields = new Dictionary<string, string>();
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=', 2);
                fields[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "";
            }
            return fields;
        }

        private string Handle(Dictionary<string, string> form)
        {
            form.TryGetValue("action", out string action);
            form.TryGetValue("token", out string token);
            lock (m_Lock)
            {
                if (token == null || !m_Owned.TryGetValue(token, out var owned))
                {
                    return Answer(false, "Invalid or expired token", null);
                }
                switch (action)
                {
                    case "getAvailableWeapons":
                        return Answer(true, "Available weapons", m_Catalogue);
                    case "getOwnedWeapons":
                        return Answer(true, "Owned weapons", owned);
                    default: // purchaseWeapon, the one action left
                        form.TryGetValue("weaponId", out string idText);
                        int.TryParse(idText, out int weaponId);
                        WeaponEntry weapon = m_Catalogue.Find(w => w.Id == weaponId);
                        if (weapon == null)
                        {
                            return Answer(false, "Weapon not found", null);
                        }
                        if (owned.Contains(weapon))
                        {
                            return Answer(false, "Weapon already owned", null);
                        }
                        owned.Add(weapon);
                        return Answer(true, "Weapon purchased", weapon);
                }
            }
        }

        private static string Answer(bool success, string message, object data)
        {
            return JsonConvert.SerializeObject(new { success, message, data });
        }
    }
}
