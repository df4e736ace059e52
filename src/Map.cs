/*
 * Holds the chunks by (cx, cz). loadChunk fills terrain for a chunk and its eight neighbours but
 * builds GameObjects only for the centre, so the centre's edge blocks see real neighbours; only
 * LOADED chunks take edits or get objects. Start reads the world name from PlayerPrefs, builds
 * Noise from that world's seed and starts the player from its saved state or above column (0, 0).
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimplexNoise;

/// <summary>
/// The world's blocks, in chunks of 16 x 16 columns and 256 blocks high: makes their terrain from
/// Noise, gives each block that touches air a GameObject, and starts the player in the world.
/// </summary>
public class Map : MonoBehaviour
{
    // The order matters: Player.UpdateChunk takes TERRAIN_DATA and earlier as not yet built.
    public enum ChunkStatus { NONE, TERRAIN_DATA, LOADED }

    public const int AIR = -1, STONE = 0, DIRT = 1, GRASS = 2;
    /// <summary>
    /// The six face neighbours: plus and minus x, y and z.
    /// </summary>
    private static readonly int[,] round = { {1, 0, 0}, {-1, 0, 0}, {0, 1, 0}, {0, -1, 0}, {0, 0, 1}, {0, 0, -1} };

    public string worldName;
    public Data data;
    public Player player;
    public ComputeShader computeShader;
    public GameObject[] blockPrefabs; // by block id

    private Noise noise;
    private Dictionary<(int, int), Chunk> chunks = new Dictionary<(int, int), Chunk> ();

    private class Chunk {
        public ChunkStatus status = ChunkStatus.TERRAIN_DATA;
        public int[,,] blocks = new int[16, 256, 16];
        public GameObject[,,] objects = new GameObject[16, 256, 16];
        public GameObject root;
    }

    void Start () {
        worldName = PlayerPrefs.GetString ("WorldName");
        noise = new Noise (data.GetSeed (worldName), computeShader);
        noise.setConfig_height1 (new NoiseConfig (40, 100, 0.01f, 0, 0, 0));
        noise.setConfig_height2 (new NoiseConfig (-10, 10, 0.04f, 0, 0, 0));
        noise.setConfig_height3 (new NoiseConfig (-2, 2, 0.1f, 0, 0, 0));
        noise.setConfig_precipitation (new NoiseConfig (0, 1, 0.01f, 0, 0, 0));
        noise.setConfig_soil (new NoiseConfig (0, 1, 0.05f, -0.2f, 0.2f, 0.2f));
        noise.setConfig_grassPeak (new NoiseConfig (80, 100, 0.02f, -4, 4, 0.1f));

        Data.PlayerInfo playerInfo = data.GetPlayerInfo (worldName);
        if (playerInfo == null) {
            // Truncates the height and adds half a block: a height of 63.7 puts the player at y =
            // 63.5 over world column (0, 0).
            float top = (int) noise.height (0, 0)[0, 0] + 0.5f;
            playerInfo = new Data.PlayerInfo (new Vector3 (0, top, 0), Vector3.zero, Vector3.zero, false);
        }
        player.initConfig (playerInfo);
        player.startActive ();
    }

    /// <summary>
    /// For each column, top is the height truncated. Above top is air. At top is grass where the
    /// height is below grassPeak, or else stone. Below top is dirt down to a depth of 1 + soil * 4,
    /// then stone. With soil 0.5 the limit is 3, so y = top - 1 to top - 3 are dirt.
    /// </summary>
    private Chunk makeChunk (int cx, int cz) {
        Chunk chunk = new Chunk ();
        float[,] height = noise.height (cx, cz);
        float[,] soil = noise.soil (cx, cz);
        float[,] grassPeak = noise.grassPeak (cx, cz);
        for (int x = 0; x < 16; x ++) {
            for (int z = 0; z < 16; z ++) {
                int top = (int) height[x, z];
                for (int y = 0; y < 256; y ++) {
                    if (y > top) {
                        chunk.blocks[x, y, z] = AIR;
                    } else if (y == top) {
                        chunk.blocks[x, y, z] = height[x, z] < grassPeak[x, z] ? GRASS : STONE;
                    } else {
                        chunk.blocks[x, y, z] = top - y <= 1 + soil[x, z] * 4 ? DIRT : STONE;
                    }
                }
            }
        }
        return chunk;
    }

    public ChunkStatus getChunkStatus (int cx, int cz) {
        Chunk chunk;
        return chunks.TryGetValue ((cx, cz), out chunk) ? chunk.status : ChunkStatus.NONE;
    }

    public List<int[]> getLoadedChunks () {
        return getChunks (ChunkStatus.LOADED);
    }

    public List<int[]> getOnlyCalcedChunks () {
        return getChunks (ChunkStatus.TERRAIN_DATA);
    }

    private List<int[]> getChunks (ChunkStatus status) {
        return chunks.Where (c => c.Value.status == status).Select (c => new [] {c.Key.Item1, c.Key.Item2}).ToList ();
    }

    /// <summary>
    /// Neighbours come first because getBlock counts a missing chunk as air, which would give every
    /// edge block of the centre an object. Existing chunks are kept, edits included. Only the
    /// centre turns LOADED, and all 16 * 256 * 16 = 65536 of its positions are then updated.
    /// </summary>
    public void loadChunk (int cx, int cz) {
        for (int i = cx - 1; i <= cx + 1; i ++) {
            for (int j = cz - 1; j <= cz + 1; j ++) {
                if (!chunks.ContainsKey ((i, j))) {
                    chunks[(i, j)] = makeChunk (i, j);
                }
            }
        }
        Chunk chunk = chunks[(cx, cz)];
        chunk.status = ChunkStatus.LOADED;
        chunk.root = new GameObject ("Chunk (" + cx + ", " + cz + ")");
        for (int x = cx * 16; x < cx * 16 + 16; x ++) {
            for (int y = 0; y < 256; y ++) {
                for (int z = cz * 16; z < cz * 16 + 16; z ++) {
                    updateBlock (x, y, z);
                }
            }
        }
    }

    /// <summary>
    /// Destroying the root removes every block object, since each is parented to it. The entry goes
    /// too, so edits are lost and a later loadChunk makes the terrain again from the noise.
    /// </summary>
    public void unloadChunk (int cx, int cz) {
        if (chunks[(cx, cz)].root != null) {
            Destroy (chunks[(cx, cz)].root);
        }
        chunks.Remove ((cx, cz));
    }

    public void deleteBlock (int x, int y, int z) {
        setBlock (AIR, x, y, z);
    }

    public void addBlock (int id, int x, int y, int z) {
        setBlock (id, x, y, z);
    }

    /// <summary>
    /// setBlock updates only the block itself; this refreshes its six neighbours, whose contact
    /// with air may have changed with it.
    /// </summary>
    public void updateRound (int x, int y, int z) {
        for (int i = 0; i < 6; i ++) {
            updateBlock (x + round[i, 0], y + round[i, 1], z + round[i, 2]);
        }
    }

    // Chunk indices and offsets within a chunk: x >> 4 is Floor (x / 16f), x & 15 the rest, for
    // negative x too.
    private Chunk builtChunk (int x, int y, int z) {
        Chunk chunk;
        chunks.TryGetValue ((x >> 4, z >> 4), out chunk);
        // Null when y is outside 0 to 255, or when the chunk is missing or has only terrain. For x
        // = -17, x >> 4 is -2 and x & 15 is 15.
        return 0 <= y && y < 256 && chunk != null && chunk.status == ChunkStatus.LOADED ? chunk : null;
    }

    /// <summary>
    /// Below the world counts as stone, so the bottom layer never touches air downward. Above 255
    /// and in missing chunks counts as air. Chunks with only terrain answer from their blocks.
    /// </summary>
    private int getBlock (int x, int y, int z) {
        Chunk chunk;
        if (y < 0) {
            return STONE;
        }
        return y < 256 && chunks.TryGetValue ((x >> 4, z >> 4), out chunk) ? chunk.blocks[x & 15, y, z & 15] : AIR;
    }

    private void setBlock (int id, int x, int y, int z) {
        Chunk chunk = builtChunk (x, y, z);
        if (chunk == null) {
            return;
        }
        chunk.blocks[x & 15, y, z & 15] = id;
        // The old object is destroyed first because updateBlock only creates an object where there
        // is none, so a changed id would otherwise keep the old prefab.
        if (chunk.objects[x & 15, y, z & 15] != null) {
            Destroy (chunk.objects[x & 15, y, z & 15]);
            chunk.objects[x & 15, y, z & 15] = null;
        }
        updateBlock (x, y, z);
    }

    // In a built chunk, a block has a GameObject exactly when it touches air.
    private void updateBlock (int x, int y, int z) {
        Chunk chunk = builtChunk (x, y, z);
        if (chunk == null) {
            return;
        }
        int id = chunk.blocks[x & 15, y, z & 15];
        bool touchesAir = false;
        // Air skips the loop and never counts as touching air, so it never gets an object and
        // never indexes blockPrefabs with -1.
        for (int i = 0; i < 6 && id != AIR; i ++) {
            touchesAir |= getBlock (x + round[i, 0], y + round[i, 1], z + round[i, 2]) == AIR;
        }
        GameObject block = chunk.objects[x & 15, y, z & 15];
        if (touchesAir && block == null) {
            block = Instantiate (blockPrefabs[id], new Vector3 (x, y, z), Quaternion.identity, chunk.root.transform);
        } else if (!touchesAir && block != null) {
            Destroy (block);
            block = null;
        }
        chunk.objects[x & 15, y, z & 15] = block;
    }
}
