/*
 * Stores each world in its own folder under persistentDataPath/worlds, named after the world.
 * NewWorld writes world.txt as three lines (the name, the seed text and the seed), and GetSeed
 * reads back the third, so a world must be created before its seed is asked for. player.json holds
 * the PlayerInfo as JSON; until it is saved, GetPlayerInfo gives null and the caller picks a
 * start.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps the worlds on disk, a folder per world under Application.persistentDataPath: the world's
/// name, seed text and seed in world.txt, the player in player.json.
/// </summary>
public class Data : MonoBehaviour
{
    [Serializable]
    public class PlayerInfo {
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 velocity;
        public bool isFlying;

        public PlayerInfo (Vector3 position, Vector3 rotation, Vector3 velocity, bool isFlying) {
            this.position = position;
            this.rotation = rotation;
            this.velocity = velocity;
            this.isFlying = isFlying;
        }
    }

    string WorldPath (string worldName, string file) {
        return Path.Combine (Application.persistentDataPath, "worlds", worldName, file);
    }

    public string[] GetWorldsList () {
        string worlds = Path.Combine (Application.persistentDataPath, "worlds");
        if (!Directory.Exists (worlds)) {
            return new string[0];
        }
        string[] names = Array.ConvertAll (Directory.GetDirectories (worlds), Path.GetFileName);
        // Ordinal sorting keeps the list order the same whatever the culture.
        Array.Sort (names, string.CompareOrdinal);
        return names;
    }

    public void NewWorld (string name, string seedText, float seed) {
        Directory.CreateDirectory (WorldPath (name, ""));
        // The round-trip format "R" lets GetSeed parse back exactly the same float.
        File.WriteAllLines (WorldPath (name, "world.txt"), new [] {name, seedText, seed.ToString ("R")});
    }

    public float GetSeed (string worldName) {
        return float.Parse (File.ReadAllLines (WorldPath (worldName, "world.txt"))[2]);
    }

    public void SavePlayerInfo (string worldName, PlayerInfo info) {
        File.WriteAllText (WorldPath (worldName, "player.json"), JsonUtility.ToJson (info));
    }

    public PlayerInfo GetPlayerInfo (string worldName) {
        string path = WorldPath (worldName, "player.json");
        return File.Exists (path) ? JsonUtility.FromJson<PlayerInfo> (File.ReadAllText (path)) : null;
    }
}
