// The start: does the host's part for the game's scripts. It builds the scenes "Menu" and "Game"
// in code, as the scenes would be, runs the frames and takes typed commands, one a line.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Game sets this when it builds that scene; the hold and release commands for Jump call it, so
    /// they need the Game scene loaded first.
    /// </summary>
    public static Player player;

    /// <summary>
    /// Reads commands until standard input ends and ReadLine gives null. Each line becomes one
    /// Command, and so at least one frame.
    /// </summary>
    public static void Main () {
        Start ();
        string line;
        while ((line = Console.ReadLine ()) != null) {
            Command (line);
        }
    }

    /// <summary>
    /// The builders are registered before LoadScene, which looks up its scene by name. The frame
    /// that follows runs Start and then Update on the Menu scene's behaviours.
    /// </summary>
    public static void Start () {
        Host.Register ("Menu", Menu);
        Host.Register ("Game", Game);
        SceneManager.LoadScene ("Menu");
        Host.Frame ();
    }

    /// <summary>
    /// Splits on single spaces, so doubled spaces make empty words. rest is everything after the
    /// second word: for "type NewName My World" it skips 4 + 7 + 2 = 13 characters and gives "My
    /// World".
    /// </summary>
    public static void Command (string line) {
        string[] words = line.Split (' ');
        string rest = words.Length > 2 ? line.Substring (words[0].Length + words[1].Length + 2) : "";
        switch (words[0]) {
            case "click":
                // Skips the six characters of "click ", so a name may hold spaces.
                string name = line.Substring (6);
                // A live Button with that object name wins. Failing that, the first live WorldItem
                // whose Name text matches is clicked through its PlayButton. A name that matches
                // neither clicks nothing.
                Button button = Host.Live<Button> ().FirstOrDefault (b => b.gameObject.name == name);
                (button ?? Host.Live<WorldItem> ().FirstOrDefault (item => item.Name.text == name)?.PlayButton)?.onClick.Invoke ();
                break;
            case "type":
                // First throws if no live Text has that object name.
                Host.Live<Text> ().First (text => text.gameObject.name == words[1]).text = rest;
                break;
            case "wait":
                // Runs seconds times 60 frames in all, counting the frame that ends every command:
                // "wait 0.5" runs frames 1 to 29 here and the 30th at the end.
                for (int frame = 1; frame < float.Parse (words[1]) * 60; frame ++) {
                    Host.Frame ();
                }
                break;
            case "show":
                // Walks live components in the creation order of their objects. Buttons print as
                // [name] and texts as name: text; other components print nothing.
                foreach (Component component in Host.Live<Component> ()) {
                    if (component is Button) {
                        Console.WriteLine ("[" + component.gameObject.name + "]");
                    } else if (component is Text text) {
                        Console.WriteLine (component.gameObject.name + ": " + text.text);
                    }
                }
                break;
            case "hold":
            case "release":
                // Jump goes straight to the player; any other word must name a KeyCode, or
                // Enum.Parse throws. A held key stays in Input.keys across frames until it is
                // released, unlike mouse, look and touch input.
                bool hold = words[0] == "hold";
                if (words[1] == "Jump") {
                    if (hold) player.JumpButtonDown (); else player.JumpButtonUp ();
                } else if (hold) {
                    Input.keys.Add (Enum.Parse<KeyCode> (words[1]));
                } else {
                    Input.keys.Remove (Enum.Parse<KeyCode> (words[1]));
                }
                break;
            case "mouse":
                // Buttons 0 and 1 are cleared after this command's frame, so a press lasts exactly
                // that frame.
                Input.mouseButtons[int.Parse (words[1])] = true;
                break;
            case "look":
                Input.mouseX = float.Parse (words[1]);
                Input.mouseY = float.Parse (words[2]);
                break;
            case "touch":
                // "touch 0 Moved 100 200 5 -3" gives finger 0 in phase Moved at (100, 200), having
                // moved by (5, -3). With only two numbers the delta is zero.
                float[] numbers = words.Skip (3).Select (float.Parse).ToArray ();
                Input.touches = new [] { new Touch {
                    fingerId = int.Parse (words[1]),
                    phase = Enum.Parse<TouchPhase> (words[2]),
                    position = new Vector2 (numbers[0], numbers[1]),
                    deltaPosition = numbers.Length > 2 ? new Vector2 (numbers[2], numbers[3]) : new Vector2 (0, 0),
                } };
                break;
        }
        // Every command, unknown ones included, ends with one frame so that Update sees its input.
        // The resets after it make clicks, mouse motion and touches last only that frame.
        Host.Frame ();
        Input.mouseButtons[0] = Input.mouseButtons[1] = false;
        Input.mouseX = Input.mouseY = 0;
        Input.touches = new Touch[0];
    }

    static GameObject Add (string name, GameObject parent) {
        GameObject child = new GameObject (name);
        child.transform.parent = parent.transform;
        return child;
    }

    static Text AddText (string name, GameObject parent) {
        return Add (name, parent).AddComponent<Text> ();
    }

    static void AddButton (string name, GameObject parent, UnityAction onClick) {
        Add (name, parent).AddComponent<Button> ().onClick.AddListener (onClick);
    }

    /// <summary>
    /// Builds the menu scene: an EventSystem whose fields point at the panels, texts and item
    /// prefab. The prefab sits under Host.prefabs, which LoadScene made inactive, so neither show
    /// nor click sees its Name or PlayButton. Two buttons are named Back; click takes the first
    /// live one.
    /// </summary>
    static void Menu () {
        GameObject canvas = new GameObject ("Canvas");
        EventSystem events = new GameObject ("EventSystem").AddComponent<EventSystem> ();
        events.data = events.gameObject.AddComponent<Data> ();
        events.Home = Add ("Home", canvas);
        events.Worlds = Add ("Worlds", canvas);
        events.ListContent = Add ("ListContent", events.Worlds);
        events.NewWorld = Add ("NewWorld", canvas);
        events.NewName = AddText ("NewName", events.NewWorld);
        events.NewSeed = AddText ("NewSeed", events.NewWorld);
        events.ErrorTip = AddText ("ErrorTip", events.NewWorld).gameObject;
        events.ItemPrefab = Add ("ItemPrefab", Host.prefabs);
        WorldItem item = events.ItemPrefab.AddComponent<WorldItem> ();
        item.Name = AddText ("Name", events.ItemPrefab);
        item.PlayButton = Add ("PlayButton", events.ItemPrefab).AddComponent<Button> ();
        AddButton ("Worlds", events.Home, events.ToWorldList);
        AddButton ("New", events.Home, events.ToNewWorld);
        AddButton ("Exit", events.Home, events.Exit);
        AddButton ("Back", events.Worlds, events.ToHome);
        AddButton ("Generate", events.NewWorld, events.Generate);
        AddButton ("Back", events.NewWorld, events.ToHome);
    }

    static GameObject Block (string name) {
        GameObject block = Add (name, Host.prefabs);
        block.tag = "Block";
        block.AddComponent<BoxCollider> ();
        return block;
    }

    static void Game () {
        GameObject canvas = new GameObject ("Canvas");
        canvas.AddComponent<RectTransform> ().rect = new Rect (0, 0, Screen.width, Screen.height);
        player = new GameObject ("Player").AddComponent<Player> ();
        CharacterController controller = player.gameObject.AddComponent<CharacterController> ();
        // The capsule is 1.8 high and centred 0.9 up, so it spans from the player's feet to 1.8
        // above them; the camera sits at eye height 1.6.
        controller.height = 1.8f;
        controller.radius = 0.3f;
        controller.center = new Vector3 (0, 0.9f, 0);
        player.cam = Add ("Camera", player.gameObject);
        player.cam.transform.localPosition = new Vector3 (0, 1.6f, 0);
        player.cam.AddComponent<Camera> ();
        player.joystick = Add ("Joystick", canvas);
        player.joystick.AddComponent<RectTransform> ();
        player.stick = Add ("Stick", player.joystick);
        player.stick.AddComponent<RectTransform> ();
        player.positionText = AddText ("Position", canvas);
        player.chunkText = AddText ("Chunk", canvas);
        player.velocityText = AddText ("Velocity", canvas);
        player.rotationText = AddText ("Rotation", canvas);
        player.flyText = AddText ("Fly", canvas);
        player.collisionText = AddText ("Collision", canvas);
        player.OperateText = AddText ("Operate", canvas);

        Map map = new GameObject ("Map").AddComponent<Map> ();
        // Map and Player share one Data component on the map object.
        map.data = player.data = map.gameObject.AddComponent<Data> ();
        map.player = player;
        player.map = map;
        map.computeShader = new ComputeShader ();
        // The order Stone, Dirt, Grass matches Map's ids 0, 1 and 2, because Map indexes
        // blockPrefabs by block id.
        map.blockPrefabs = new [] { Block ("Stone"), Block ("Dirt"), Block ("Grass") };
    }
}
