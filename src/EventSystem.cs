/*
 * Drives the main menu: it switches among the home, world list and new-world panels, fills the
 * list with one row per saved world, and creates new worlds. Playing a world and creating one both
 * end by storing its name under the "WorldName" preference and loading the "Game" scene. A new
 * world's seed comes from hashing the typed seed text through mash and alea.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class EventSystem : MonoBehaviour
{
    public Data data;
    public GameObject Home;
    public GameObject Worlds;
    public GameObject ListContent;
    public GameObject ItemPrefab;
    public GameObject NewWorld;
    public Text NewName;
    public Text NewSeed;
    public GameObject ErrorTip;

    // Start is called before the first frame update
    void Start () {
        ToHome ();
        LoadList ();
    }

    public void LoadList () {
        print("[LoadList]");
        string[] worldsList = data.GetWorldsList();
        for (int i = 0; i < worldsList.Length; i ++){
            GameObject item = Instantiate (ItemPrefab, new Vector3 (0, 0, 0), Quaternion.Euler (0, 0, 0), ListContent.transform);
            // name is declared inside the loop body, so each listener closure captures its own
            // world name, not the last one.
            string name = worldsList[i];
            print (name);
            (item.GetComponent<WorldItem> ()).Name.text = name;
            (item.GetComponent<WorldItem> ()).PlayButton.onClick.AddListener (delegate () {
                PlayerPrefs.SetString ("WorldName", name);
                SceneManager.LoadScene ("Game");
            });
        }
    }

    public void ToHome () {
        print ("[ToHome]");
        Home.SetActive (true);
        Worlds.SetActive (false);
        NewWorld.SetActive (false);
    }

    public void ToWorldList () {
        print ("[ToWorldList]");
        Home.SetActive (false);
        Worlds.SetActive (true);
        NewWorld.SetActive (false);
    }

    public void ToNewWorld () {
        print ("[ToNewWorld]");
        Home.SetActive (false);
        Worlds.SetActive (false);
        NewWorld.SetActive (true);
        // Hiding the tip stops a message from an earlier failed Generate from showing when the
        // form reopens.
        ErrorTip.SetActive(false);
    }

    /// <summary>
    /// Folds each character code into a running long and returns its low 32 bits times 2^-32, so
    /// the result lies in [0, 1).
    /// </summary>
    double mash(string data){
        long n = 0xefc8249d;
        for(int i = 0; i < data.Length; i++){
            n += Convert.ToInt32(data[i]);
            double h = 0.02519603282416938 * n;
            n = (long)h;
            h -= n;
            h *= n;
            n = (long)h;
            h -= n;
            n += (long)(h * 0x100000000);
        }
        return (uint) n * 2.3283064365386963e-10;
    }

    float alea(string arg){
        double s0 = 0;
        double s1 = 0;
        double s2 = 0;
        double c = 1;

        s0 = mash(" ");
        s1 = mash(" ");
        s2 = mash(" ");

        // The argument's hash is subtracted from the hash of a single space, and 1 is added if the
        // result is negative, which keeps s0 in [0, 1).
        s0 -= mash(arg);
        if (s0 < 0) {
        s0 += 1;
        }

        s1 -= mash(arg);
        if (s1 < 0) {
        s1 += 1;
        }

        s2 -= mash(arg);
        if (s2 < 0) {
        s2 += 1;
        }

        // The returned seed depends only on s0: s0 = 0.5 gives t just above 1045819.5, and the
        // cast below strips the integer part, leaving about 0.5.
        double t = 2091639 * s0 + c * 2.3283064365386963e-10; // 2^-32

        s0 = s1;
        s1 = s2;

        return (float)(t - (int) t);
    }

    public void Generate () {
        // Both checks show the tip and return before anything is written; the duplicate check is
        // an exact, case-sensitive match.
        if (NewName.text == "") {
            ErrorTip.GetComponent<Text> ().text = "The name is required!";
            ErrorTip.SetActive (true);
            return;
        }
        foreach (string worldName in data.GetWorldsList ()) {
            if (worldName == NewName.text) {
                ErrorTip.GetComponent<Text> ().text = "This name is already in use!";
                ErrorTip.SetActive (true);
                return;
            }
        }

        float seed = alea(NewSeed.text);

        print("[Generate]" + NewName.text + "\nseedText: " + NewSeed.text + "\nseed: " + seed.ToString());
        data.NewWorld (NewName.text, NewSeed.text, seed);
        PlayerPrefs.SetString ("WorldName", NewName.text);
        SceneManager.LoadScene ("Game");
    }

    public void Exit () {
        Application.Quit ();
    }
}
