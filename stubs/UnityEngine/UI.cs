// Stand-in for UnityEngine.UI: the texts and buttons the game uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI;

public class Graphic : Component
{
    public Color color = Color.white;
}

public class Text : Graphic
{
    public string text = "";
}

/// <summary>
/// No interactable flag here, unlike Unity's Button; only Invoke runs the listeners.
/// </summary>
public class Button : Component
{
    public ButtonClickedEvent onClick = new ButtonClickedEvent();

    public class ButtonClickedEvent
    {
        private readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() => listeners.ToList().ForEach(it => it());
    }
}
