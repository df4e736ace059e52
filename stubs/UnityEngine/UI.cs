// A stand-in for Unity's engine: the UI texts and buttons, and their events.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction ();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction> ();

        public void AddListener (UnityAction call) => listeners.Add (call);

        /// <summary>
        /// Calls only listeners added with AddListener; Unity also calls persistent listeners set
        /// in the editor.
        /// </summary>
        public void Invoke () {
            foreach (UnityAction call in listeners.ToArray ()) {
                call ();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Button : Component
    {
        public Events.UnityEvent onClick = new Events.UnityEvent ();
    }
}
