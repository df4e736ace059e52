/*
 * Drives the game end to end through text commands given to Program.Command (clicks, typing, held
 * keys, mouse looks, touches and waits), then checks the printed panel listing, PlayerPrefs, the
 * Map's chunks, the blocks present as live BoxColliders and the player's HUD texts. The
 * constructor gives every test a new temporary persistentDataPath, cleared keys and a started
 * Program. Tests call Program.Start again to get back to the menu, and worlds saved earlier in
 * that directory stay there. Show captures what the show command prints, and Blocks and Top read
 * one terrain column.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The game as a user would try it from the start command, through the example's scenes.
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this runs before each one. The fresh
    /// directory keeps each test's saved worlds apart, and clearing Input.keys drops keys left held
    /// by an earlier test.
    /// </summary>
    public GameTests () {
        Application.persistentDataPath = Directory.CreateTempSubdirectory ().FullName;
        Input.keys.Clear ();
        Program.Start ();
    }

    static void Run (params string[] commands) {
        foreach (string command in commands) {
            Program.Command (command);
        }
    }

    /// <summary>
    /// Console.Out is swapped only around the one show command, so the result is just its listing,
    /// such as "[Worlds]\n[New]\n[Exit]\n" on the start menu.
    /// </summary>
    static string Show () {
        TextWriter console = Console.Out;
        var output = new StringWriter ();
        Console.SetOut (output);
        Program.Command ("show");
        Console.SetOut (console);
        return output.ToString ();
    }

    static void NewWorld (string name, string seed) {
        Run ("click New", "type NewName " + name, "type NewSeed " + seed, "click Generate");
    }

    /// <summary>
    /// Looked up by name on every access, so after Program.Start and a new Generate it gives the
    /// Map of the current world.
    /// </summary>
    static Map Map => GameObject.Find ("Map").GetComponent<Map> ();
    static Player Player => Program.player;
    static Vector3 Position => Player.transform.position;

    /// <summary>
    /// Lists the boxes whose x and z equal the column exactly, top first, as name then height, e.g.
    /// "Stone(Clone)40".
    /// </summary>
    static string[] Blocks (int x, int z) {
        return Host.Live<BoxCollider> ().Where (c => c.transform.position.x == x && c.transform.position.z == z)
            .OrderByDescending (c => c.transform.position.y).Select (c => c.gameObject.name + c.transform.position.y).ToArray ();
    }

    /// <summary>
    /// Highest box in the column; LINQ's Max throws if the column has no boxes.
    /// </summary>
    static int Top (int x, int z) => (int) Host.Live<BoxCollider> ().Where (c => c.transform.position.x == x && c.transform.position.z == z).Max (c => c.transform.position.y);

    [Fact]
    public void NavigationShowsOnePanelAtATime () {
        Assert.Equal ("[Worlds]\n[New]\n[Exit]\n", Show ());
        Run ("click Worlds");
        Assert.Equal ("[Back]\n", Show ());
        Run ("click Back", "click New");
        Assert.Equal ("NewName: \nNewSeed: \n[Generate]\n[Back]\n", Show ());
        Run ("click Back");
        Assert.Equal ("[Worlds]\n[New]\n[Exit]\n", Show ());
    }

    [Fact]
    public void NewWorldChecksTheNameAndSavesTheSeed () {
        // Generate with an empty name stays on the panel and shows the error tip.
        Run ("click New", "click Generate");
        Assert.Contains ("ErrorTip: The name is required!", Show ());
        NewWorld ("b", "hills");
        Assert.Equal ("b", PlayerPrefs.GetString ("WorldName"));
        Assert.NotNull (GameObject.Find ("Player"));
        // Returning to the menu keeps saved worlds, so a second "b" is refused.
        Program.Start ();
        NewWorld ("b", "other");
        Assert.Contains ("ErrorTip: This name is already in use!", Show ());
        Program.Start ();
        NewWorld ("a", "hills");
        Program.Start ();
        NewWorld ("c", "other");
        // Worlds with the same seed text get the same stored seed, and the stored value lies
        // between 0 and 1.
        Assert.Equal (Map.data.GetSeed ("a"), Map.data.GetSeed ("b"));
        Assert.NotEqual (Map.data.GetSeed ("a"), Map.data.GetSeed ("c"));
        Assert.InRange (Map.data.GetSeed ("c"), 0, 1);
    }

    [Fact]
    public void WorldListPlaysASavedWorld () {
        NewWorld ("b", "1");
        Program.Start ();
        NewWorld ("a", "2");
        Program.Start ();
        Run ("click Worlds");
        // The list is in name order: "a" comes before "b" although "b" was made first.
        Assert.Equal ("[Back]\nName: a\n[PlayButton]\nName: b\n[PlayButton]\n", Show ());
        Run ("click b");
        Assert.Equal ("b", PlayerPrefs.GetString ("WorldName"));
        Assert.Equal ("b", Map.worldName);
    }

    [Fact]
    public void ExitEndsTheProgram () {
        // Runs the built program in its own process, so Exit can end it without stopping the test
        // host. The 20 s wait fails the test if it keeps running, and the later show must not
        // print the menu.
        var start = new ProcessStartInfo ("dotnet", typeof (Program).Assembly.Location) { RedirectStandardInput = true, RedirectStandardOutput = true };
        Process program = Process.Start (start);
        program.StandardInput.WriteLine ("click Exit");
        program.StandardInput.WriteLine ("show");
        Assert.True (program.WaitForExit (20000));
        Assert.DoesNotContain ("[New]", program.StandardOutput.ReadToEnd ());
    }

    [Fact]
    public void GameStartBuildsTheChunksAroundThePlayer () {
        NewWorld ("a", "a");
        // Chunk counts right after Generate, before any wait.
        Assert.Equal (9, Map.getLoadedChunks ().Count);
        Assert.Equal (16, Map.getOnlyCalcedChunks ().Count);
        // The player spawns on the top block of column 0, 0.
        Assert.Equal ("position: (0, " + Top (0, 0) + ", 0)", Player.positionText.text);
        Run ("wait 0.5");
        Assert.Equal ("collisionFlags: Below", Player.collisionText.text);
    }

    [Fact]
    public void TerrainComesFromTheSeed () {
        NewWorld ("a", "hills");
        // The first 16 columns along z 0 must vary in height, stay between 28 and 112 and be
        // topped by grass or stone.
        int[] heights = Enumerable.Range (0, 16).Select (x => Top (x, 0)).ToArray ();
        Assert.True (heights.Distinct ().Count () > 1);
        Assert.All (heights, h => Assert.InRange (h, 28, 112));
        Assert.All (Enumerable.Range (0, 16), x => Assert.Matches ("^(Grass|Stone)", Blocks (x, 0)[0]));
        Program.Start ();
        NewWorld ("b", "hills");
        // The same seed text in a new world gives the same heights.
        Assert.Equal (heights, Enumerable.Range (0, 16).Select (x => Top (x, 0)));
        Program.Start ();
        NewWorld ("c", "a");
        Assert.NotEqual (heights, Enumerable.Range (0, 16).Select (x => Top (x, 0)));
        float[,] error = new SimplexNoise.Noise (0.5f, Map.computeShader).calc (new SimplexNoise.NoiseConfigError (4, -4, 0.1f), 1, 0, 0);
        Assert.NotEqual (0, error[15, 15]);
    }

    [Fact]
    public void ChunksFollowThePlayer () {
        NewWorld ("a", "a");
        Player.transform.position = new Vector3 (20, 120, 0);
        Run ("wait 0.2");
        Assert.Equal (Map.ChunkStatus.LOADED, Map.getChunkStatus (-1, 0));
        Assert.Equal (Map.ChunkStatus.NONE, Map.getChunkStatus (-2, 0));
        Assert.Equal (Map.ChunkStatus.LOADED, Map.getChunkStatus (3, 0));
        Player.transform.position = new Vector3 (160, 120, 0);
        Run ("wait 0.2");
        // After the jump to x 160, every loaded and calculated chunk has an x index from 8 to 12,
        // so chunks left behind near 0 are gone.
        Assert.All (Map.getLoadedChunks (), c => Assert.InRange (c[0], 8, 12));
        Assert.All (Map.getOnlyCalcedChunks (), c => Assert.InRange (c[0], 8, 12));
        Assert.Equal (Map.ChunkStatus.LOADED, Map.getChunkStatus (10, 1));
    }

    [Fact]
    public void PlayerIsSavedAndRestored () {
        NewWorld ("a", "a");
        // Two quick Space presses turn on flight, and then holding Space climbs. "look 20 0" turns
        // the yaw to 60, so that height and view are what must come back after the reload.
        Run ("wait 0.5", "hold Space", "release Space", "hold Space", "wait 0.5", "release Space", "look 20 0", "wait 2");
        Vector3 saved = Position;
        Assert.True (saved.y > Top (0, 0) + 1);
        Program.Start ();
        Run ("click Worlds", "click a", "wait 1");
        Assert.Equal (saved, Position);
        // Yaw moves 3 degrees per look unit: 20 gives 60 here, and 10 gives 30 in the mouse-look
        // test.
        Assert.Equal ("rotation: (0, 60, 0)", Player.rotationText.text);
    }

    [Fact]
    public void WalkingFollowsTheViewAndGravity () {
        NewWorld ("a", "a");
        Run ("hold W", "wait 1");
        float walked = Position.z;
        Run ("hold LeftControl", "wait 1", "release W");
        // One second of W covers about 3 units. With LeftControl also held, the next second covers
        // about 5.
        Assert.InRange (walked, 2.5f, 3.5f);
        Assert.InRange (Position.z - walked, 4.5f, 5.5f);
        Assert.Equal (0, Position.x, 3);
        // "look 30 0" turns the yaw by 90, so W now walks along +x instead of z.
        Run ("look 30 0", "hold W", "wait 0.5", "release W");
        Assert.True (Position.x > 1);
        Assert.StartsWith ("position: (" + (int) Position.x, Player.positionText.text);
        Vector3 ground = Position;
        // Lifted 5 units, the player falls back onto exactly the same spot and reports ground
        // below.
        Player.transform.position += new Vector3 (0, 5, 0);
        Run ("wait 2");
        Assert.Equal ("collisionFlags: Below", Player.collisionText.text);
        Assert.Equal (ground, Position);
    }

    [Fact]
    public void JumpWaitsForTheGroundAndTheRestTime () {
        NewWorld ("a", "a");
        float ground = Position.y;
        Run ("wait 0.5", "hold Space");
        Assert.Equal ("velocity: (0, 4, 0)", Player.velocityText.text);
        Run ("wait 0.4");
        Assert.True (Position.y > ground + 0.5f);
        Run ("release Space", "wait 1");
        Assert.Equal (ground, Position.y, 3);
        // With Space still held, the jump fires only after 3 s of rest. The 0.2 s wait is too
        // short, and by the end of the 1 s, 0.2 s and 2 s waits more than 3 s have passed.
        Player.jumpRestTime = 3;
        Run ("hold Space", "wait 0.2");
        Assert.Equal (ground, Position.y, 3);
        Run ("wait 2");
        Assert.True (Position.y > ground);
    }

    [Fact]
    public void DoubleSpaceTogglesFlight () {
        NewWorld ("a", "a");
        float ground = Position.y;
        // A hold straight after a release, with no wait between, counts as a double press and
        // turns on flight.
        Run ("wait 0.5", "hold Space", "release Space", "hold Space");
        Assert.Equal ("fly: True", Player.flyText.text);
        Run ("wait 1", "release Space", "wait 1");
        // Holding Space in flight climbs about 5 units in a second, and LeftShift brings the
        // player down again.
        Assert.InRange (Position.y, ground + 4, ground + 6);
        Run ("hold LeftShift", "wait 0.5", "release LeftShift");
        Assert.InRange (Position.y, ground + 1.5f, ground + 4);
        // A second double press ends flight, and the player falls back to the ground.
        Run ("hold Space", "release Space", "hold Space", "release Space", "wait 1");
        Assert.Equal ("fly: False", Player.flyText.text);
        Assert.Equal (ground, Position.y, 3);
    }

    [Fact]
    public void MouseLookClampsPitchAndWrapsYaw () {
        NewWorld ("a", "a");
        // A 100-unit rise is clamped to pitch -89, and the yaw becomes 10 × 3 = 30.
        Run ("look 10 100");
        Assert.Equal ("rotation: (-89, 30, 0)", Player.rotationText.text);
        // -40 units turn the yaw to 30 - 120 = -90, which wraps to 270.
        Run ("look -40 0");
        Assert.Equal ("rotation: (-89, 270, 0)", Player.rotationText.text);
    }

    [Fact]
    public void TouchMovesLooksAndJumps () {
        NewWorld ("a", "a");
        // A drag on the left of the screen walks forward. A drag of 80 matches the W speed, and a
        // longer drag of 220 matches the faster LeftControl speed.
        Run ("touch 1 Began 100 500", "touch 1 Moved 100 580 0 80", "wait 1");
        float walked = Position.z;
        Run ("touch 1 Moved 100 800 0 220", "wait 1", "touch 1 Ended 100 800");
        Assert.InRange (walked, 2.5f, 3.5f);
        Assert.InRange (Position.z - walked, 4.5f, 5.5f);
        // A drag on the right of the screen turns the view: 10 pixels give 5 degrees of yaw.
        Run ("touch 2 Began 1500 500", "touch 2 Moved 1510 500 10 0", "touch 2 Ended 1510 500");
        Assert.Equal ("rotation: (0, 5, 0)", Player.rotationText.text);
        Run ("wait 1", "hold Jump");
        Assert.Equal ("velocity: (0, 4, 0)", Player.velocityText.text);
    }

    [Fact]
    public void MouseBreaksAndPlacesBlocks () {
        NewWorld ("a", "a");
        int top = Top (0, 0);
        // Looking straight down, the left button removes the top block of column 0, 0, leaving the
        // dirt below it on top.
        Run ("look 0 -30", "wait 0.5", "mouse 0");
        Assert.Equal ("Operate: Destroy(0," + top + ",0)", Player.OperateText.text);
        Assert.Equal ("Dirt" + (top - 1), Blocks (0, 0)[0].Replace ("(Clone)", ""));
        // Still looking down, the right click does not give a Place, so the text still starts with
        // Destroy.
        Run ("wait 1", "mouse 1");
        Assert.StartsWith ("Operate: Destroy", Player.OperateText.text);
        Run ("look 0 15", "wait 0.5", "mouse 1");
        // Reads the placed block's coordinates from text such as "Operate: Place(0,41,1) Stone",
        // giving [0, 41, 1]. That column's top block must then be the new stone.
        int[] placed = Regex.Match (Player.OperateText.text, @"^Operate: Place\((.*)\) Stone$").Groups[1].Value.Split (',').Select (int.Parse).ToArray ();
        Assert.Equal ("Stone(Clone)" + placed[1], Blocks (placed[0], placed[2])[0]);
    }
}
