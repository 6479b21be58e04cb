/*
 * Places a grid of chunk prefabs keyed by integer coordinates, keeping all of them loaded on a
 * server or host and streaming them around the local player on a client. Awake picks the role from
 * NetworkManager state: a dedicated server instantiates and network-spawns every chunk into
 * _active, anything else fills per-coordinate pools of inactive instances, and a host does both.
 * Every updateInterval seconds StreamLoop calls UpdateChunks. On a non-server, UpdateChunks moves
 * pooled instances into _active when the player comes within the load distance of a chunk's
 * centre, and back into their pool beyond the unload distance. The player's transform comes from
 * the CharacterAttached signal or from the local client's player object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FenmeVio.Shared.Signalling;
using Unity.Netcode;
using UnityEngine;

public class PrefabChunkStreamer : MonoBehaviour
{
	[Header("Chunk Setup")]
	public List<ChunkDefinition> chunkDefinitions = new List<ChunkDefinition>();
	public float cellSize = 100f;
	public Vector2 gridOffset = Vector2.zero;

	[Header("Streaming Settings")]
	[Range(0f, 1f)] public float loadThreshold = 0.3f;
	[Range(0f, 1f)] public float unloadThreshold = 0.3f;
	public float updateInterval = 0.5f;

	[Header("Pooling")]
	public int poolSizePerChunk = 1;

	/// <summary>
	/// _pools holds inactive instances per coordinate; _active maps each loaded coordinate to the
	/// instance currently shown, at most one per coordinate.
	/// </summary>
	private Dictionary<Vector2Int, Queue<GameObject>> _pools = new Dictionary<Vector2Int, Queue<GameObject>>();
	private Dictionary<Vector2Int, GameObject> _active = new Dictionary<Vector2Int, GameObject>();
	private Transform _player;

	private void Awake()
	{
		if (!Application.isPlaying)
			return;

		// The role is read once, when Awake runs. If networking has not started yet, or there is
		// no NetworkManager, this falls to the pool branch and nothing is spawned.
		if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer && !NetworkManager.Singleton.IsClient)
		{
			// Dedicated Server: Spawn ALL chunks immediately as NetworkObjects so objects exist on the server
			foreach (var chunk in chunkDefinitions)
			{
				// When two definitions share a coordinate, only the first is used.
				if (chunk.prefab == null || _active.ContainsKey(chunk.coord))
					continue;

				GameObject inst = Instantiate(chunk.prefab, transform);
				inst.name = $"Chunk_{chunk.coord.x}_{chunk.coord.y}";
				inst.SetActive(true);

				var netObj = inst.GetComponent<NetworkObject>();
				if (netObj != null)
				{
					// destroyWithScene: false keeps the spawned chunk from being destroyed on
					// scene unload.
					netObj.Spawn(destroyWithScene: false);
				}

				_active.Add(chunk.coord, inst);
				Debug.Log($"[PrefabChunkStreamer] Dedicated Server: Loaded chunk {chunk.coord}", inst);
			}
		}
		else
		{
			// Clients: Initialize local client-side visual pools
			foreach (var chunk in chunkDefinitions)
			{
				if (chunk.prefab == null || _pools.ContainsKey(chunk.coord))
					continue;

				var queue = new Queue<GameObject>();
				// Only one pooled instance is dequeued per activation, so extra pool entries stay
				// inactive.
				for (int i = 0; i < poolSizePerChunk; i++)
				{
					GameObject inst = Instantiate(chunk.prefab, transform);
					inst.name = $"Chunk_{chunk.coord.x}_{chunk.coord.y}";
					inst.SetActive(false);
					queue.Enqueue(inst);
				}
				_pools.Add(chunk.coord, queue);
			}
		}

		// If this is a Host (Server + Client), we also need to pre-spawn all chunks on the Host!
		if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer && NetworkManager.Singleton.IsClient)
		{
			foreach (var chunk in chunkDefinitions)
			{
				if (chunk.prefab == null || _active.ContainsKey(chunk.coord))
					continue;

				GameObject inst = Instantiate(chunk.prefab, transform);
				inst.name = $"Chunk_{chunk.coord.x}_{chunk.coord.y}";
				inst.SetActive(true);

				var netObj = inst.GetComponent<NetworkObject>();
				if (netObj != null)
				{
					netObj.Spawn(destroyWithScene: false);
				}

				_active.Add(chunk.coord, inst);
				Debug.Log($"[PrefabChunkStreamer] Host (Server): Loaded chunk {chunk.coord}", inst);
			}
		}
	}

	private void OnEnable()
	{
		if (NetworkManager.Singleton != null)
		{
			NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
			NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnected;
		}
		SignalDispatcher.RegisterSignal<GameObject>("CharacterAttached", OnCharacterAttached);

		TryAssignLocalPlayer();
		if (Application.isPlaying)
			StartCoroutine(StreamLoop());
	}

	private void OnDisable()
	{
		if (NetworkManager.Singleton != null)
		{
			NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnected;
			NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnected;
		}
		SignalDispatcher.UnregisterSignal<GameObject>("CharacterAttached", OnCharacterAttached);
	}

	private void OnClientConnected(ulong clientId)
	{
		if (clientId == NetworkManager.Singleton.LocalClientId)
		{
			TryAssignLocalPlayer();
		}
	}

	private void OnClientDisconnected(ulong clientId)
	{
		if (clientId == NetworkManager.Singleton.LocalClientId)
		{
			_player = null;
		}
	}

	private void OnCharacterAttached(GameObject playerGO)
	{
		if (playerGO == null) return;
		_player = playerGO.transform;
		Debug.Log("[PrefabChunkStreamer] Local player assigned via CharacterAttached signal.", playerGO);
	}

	private void TryAssignLocalPlayer()
	{
		if (NetworkManager.Singleton == null) return;
		if (NetworkManager.Singleton.ConnectedClients.TryGetValue(NetworkManager.Singleton.LocalClientId, out var client) && client.PlayerObject != null)
		{
			_player = client.PlayerObject.transform;
		}
	}

	private IEnumerator StreamLoop()
	{
		// Waits one frame so the first update runs after the frame in which streaming began.
		yield return null;
		while (true)
		{
			UpdateChunks();
			yield return new WaitForSeconds(updateInterval);
		}
	}

	private void UpdateChunks()
	{
		// A server or host keeps the chunks it spawned active; only a client streams.
		if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer) return;
		// Retried on each update, so a player object that appears later is still found without a
		// callback.
		if (_player == null) TryAssignLocalPlayer();
		if (_player == null) return;

		Vector2 playerPos = new Vector2(_player.position.x - gridOffset.x, _player.position.z - gridOffset.y);
		float half = cellSize * 0.5f;
		// With cellSize 100 and loadThreshold 0.3, loadDist is 50 + 30 = 80, measured from the
		// chunk centre in the XZ plane; with equal thresholds the load and unload radii are the
		// same.
		float loadDist = half + loadThreshold * cellSize;
		float unloadDist = half + unloadThreshold * cellSize;

		var toActivate = new HashSet<Vector2Int>();
		foreach (var chunk in chunkDefinitions)
		{
			// Chunk centres are coord times cellSize in offset space; gridOffset is subtracted
			// from the player position instead, so chunk (2,-1) sits at (200,-100) there.
			Vector2 center = new Vector2(chunk.coord.x * cellSize, chunk.coord.y * cellSize);
			if (Vector2.Distance(playerPos, center) <= loadDist)
				toActivate.Add(chunk.coord);
		}

		foreach (var coord in toActivate.Except(_active.Keys))
		{
			// A coordinate with no pool (null prefab) or an empty queue is skipped.
			if (_pools.TryGetValue(coord, out var queue) && queue.Count > 0)
			{
				var go = queue.Dequeue();
				go.SetActive(true);
				_active[coord] = go;
				Debug.Log($"[Streamer] ▶ LOAD {coord}", go);
			}
		}


		// Keys are copied to a list because entries are removed while iterating.
		var toRemove = _active.Keys.ToList();
		foreach (var coord in toRemove)
		{
			Vector2 center = new Vector2(coord.x * cellSize, coord.y * cellSize);
			if (Vector2.Distance(playerPos, center) > unloadDist)
			{
				var go = _active[coord];
				go.SetActive(false);
				_pools[coord].Enqueue(go);
				_active.Remove(coord);
				Debug.Log($"[Streamer] ⏹ UNLOAD {coord}", go);
			}
		}
	}

	// In Scene view, draw grid and active chunks
	private void OnDrawGizmos()
	{
		float size = cellSize;
		// Gizmo squares have side cellSize plus twice the threshold margin, e.g. 160 for 100 and
		// 0.3, so their half-side equals the circular load or unload radius used at runtime.
		float loadSize = cellSize + 2f * loadThreshold * cellSize;
		float unloadSize = cellSize + 2f * unloadThreshold * cellSize;

		Gizmos.color = new Color(1f, 1f, 1f, 0.2f);
		foreach (var chunk in chunkDefinitions)
		{
			Vector2Int c = chunk.coord;
			Vector3 center = new Vector3(c.x * size + gridOffset.x, 0f, c.y * size + gridOffset.y);
			Gizmos.DrawWireCube(center, new Vector3(size, 0f, size));
		}

		foreach (var chunk in chunkDefinitions)
		{
			Vector2Int c = chunk.coord;
			Vector3 center = new Vector3(c.x * size + gridOffset.x, 0f, c.y * size + gridOffset.y);
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireCube(center, new Vector3(loadSize, 0f, loadSize));
			Gizmos.color = Color.red;
			Gizmos.DrawWireCube(center, new Vector3(unloadSize, 0f, unloadSize));
		}

		Gizmos.color = Color.green;
		foreach (var coord in _active.Keys)
		{
			Vector3 center = new Vector3(coord.x * size + gridOffset.x, 0f, coord.y * size + gridOffset.y);
			Gizmos.DrawCube(center, new Vector3(size, 0f, size));
		}
	}

	[System.Serializable]
	public struct ChunkDefinition
	{
		public Vector2Int coord;
		public GameObject prefab;
	}
}
