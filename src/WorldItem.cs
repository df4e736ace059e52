/*
 * Holds a world row's name label and play button, which LoadList fills.
 */
using UnityEngine;
using UnityEngine.UI;
public class WorldItem : MonoBehaviour
{
    public Text Name;
    public Button PlayButton;
}
