// Stand-in for Unity's UI: Text, Button, Slider and UnityEvent. A text or slider that changes is printed.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        private string _text;

        public string text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    Console.WriteLine("[" + gameObject.name + "] " + value);
                }
            }
        }
    }

    public class Button : Behaviour
    {
        protected Button() { }

        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Slider : Behaviour
    {
        /// <summary>
        /// Unlike Unity's Slider, the value is not clamped between a minValue and a maxValue, and
        /// it starts at -1 rather than 0, so a first value of 0 still prints.
        /// </summary>
        private float _value = -1;

        public float value
        {
            get { return _value; }
            set
            {
                if ((int)(value * 100) != (int)(_value * 100))
                {
                    Console.WriteLine("[" + gameObject.name + "] " + (int)(value * 100) + "%");
                }
                _value = value;
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }

        public void Invoke()
        {
            foreach (UnityAction call in _listeners.ToArray())
            {
                call();
            }
        }
    }
}
