/*
 * Stand-in for UnityEngine.UI and UnityEngine.Events: graphics that hold a colour and sprite,
 * buttons whose click event calls its listeners, and the raycaster marker. Not Unity.
 */
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (var call in listeners.ToArray()) call();
        }

        internal UnityEvent Copy() => new UnityEvent { listeners = new List<UnityAction>(listeners) };
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();

        internal override Component CloneComponent()
        {
            var copy = (Button)base.CloneComponent();
            copy.onClick = new ButtonClickedEvent();
            return copy;
        }
    }

    /// <summary>
    /// An empty marker in this stub, unlike Unity, where the raycaster hit-tests pointer events
    /// against the canvas's graphics.
    /// </summary>
    public class GraphicRaycaster : Behaviour { }
}
