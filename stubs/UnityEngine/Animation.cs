// Stand-in for UnityEngine's Animator: a plain state machine (states, transitions, animation events) that prefab code sets up.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name) { return this.name != null && (name == this.name || name == "Base Layer." + this.name); }
    }

    /// <summary>
    /// Set up by code: AddState (the first one is the default state), AddTransition, AddBehaviour. A transition's
    /// condition is a trigger or bool name ("attack"), a false bool ("!flying") or a comparison of an int or float
    /// ("hitted>0", "life==0", "life!=0", "idle_index<1"), several joined by "&&"; exitTime waits for the clip's end.
    /// Transitions from "Any" are checked first and never lead to the current state. Each Update advances the
    /// current state by Time.deltaTime * speed, sends the animation events crossed (SendMessage to this object),
    /// calls OnStateUpdate, then takes at most one transition (OnStateExit, then OnStateEnter). Used triggers are
    /// consumed. Disabling returns the animator to its default state and clears the parameters, as Unity does.
    /// </summary>
    public class Animator : Behaviour
    {
        public const string AnyState = "Any";

        [Serializable]
        class State
        {
            public string name;
            public float length;
            public bool loop;
            public StateMachineBehaviour behaviour;
            public (float time, string method)[] events;
        }

        [Serializable]
        class Transition
        {
            public string from, to;
            public string[] conditions;
            public bool exitTime;
        }

        List<State> states = new List<State>();
        List<Transition> transitions = new List<Transition>();
        List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();

        [NonSerialized] Dictionary<string, float> values = new Dictionary<string, float>();
        [NonSerialized] HashSet<string> triggers = new HashSet<string>();
        [NonSerialized] Dictionary<StateMachineBehaviour, StateMachineBehaviour> own = new Dictionary<StateMachineBehaviour, StateMachineBehaviour>(ReferenceEqualityComparer.Instance);
        [NonSerialized] State current;
        [NonSerialized] float time, eventsDone;
        [NonSerialized] bool entered;
        [NonSerialized] string playState;
        [NonSerialized] float playTime;

        public float speed { get; set; } = 1f;

        public void AddState(string name, float length = 1f, bool loop = false, StateMachineBehaviour behaviour = null, params (float time, string method)[] events)
        {
            states.Add(new State { name = name, length = length, loop = loop, behaviour = behaviour, events = events ?? new (float, string)[0] });
        }

        public void AddTransition(string from, string to, string when = null, bool exitTime = false)
        {
            var conditions = string.IsNullOrWhiteSpace(when) ? new string[0] : when.Split("&&", StringSplitOptions.TrimEntries);
            transitions.Add(new Transition { from = from, to = to, conditions = conditions, exitTime = exitTime });
        }

        /// <summary>A behaviour on the state machine itself: it sees every state.</summary>
        public void AddBehaviour(StateMachineBehaviour behaviour) { behaviours.Add(behaviour); }

        public void SetTrigger(string name) { triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }
        public void SetBool(string name, bool value) { values[name] = value ? 1 : 0; }
        public void SetInteger(string name, int value) { values[name] = value; }
        public void SetFloat(string name, float value) { values[name] = value; }
        float Get(string name) { return values.TryGetValue(name, out var v) ? v : 0; }

        /// <summary>
        /// The layer argument is ignored, since this stub has a single layer.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            playState = stateName;
            playTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return Info(current ?? (states.Count > 0 ? states[0] : null)); }

        AnimatorStateInfo Info(State s)
        {
            if (s == null) return default;
            return new AnimatorStateInfo { name = s.name, length = s.length, normalizedTime = s.length > 0 && s == current ? time / s.length : 0 };
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            foreach (var b in behaviours) if (b is T) return (T)Own(b);
            foreach (var s in states) if (s.behaviour is T) return (T)Own(s.behaviour);
            return null;
        }

        // Each animator works with its own copies of the behaviours it was given, as each Unity Animator does.
        StateMachineBehaviour Own(StateMachineBehaviour b)
        {
            if (!own.TryGetValue(b, out var mine)) own[b] = mine = Instantiate(b);
            return mine;
        }

        IEnumerable<StateMachineBehaviour> BehavioursOf(State s)
        {
            foreach (var b in behaviours) yield return Own(b);
            if (s.behaviour != null) yield return Own(s.behaviour);
        }

        void Enter(State s, float normalizedTime = 0)
        {
            current = s;
            entered = true;
            time = Math.Max(0, normalizedTime) * s.length;
            eventsDone = time > 0 ? time : -1;
            foreach (var b in BehavioursOf(s)) b.OnStateEnter(this, Info(s), 0);
        }

        void Switch(State s, float normalizedTime = 0)
        {
            var old = current;
            foreach (var b in BehavioursOf(old)) b.OnStateExit(this, Info(old), 0);
            Enter(s, normalizedTime);
        }

        State Find(string name) { return states.Find(s => s.name == name); }

        void Update()
        {
            if (states.Count == 0) return;
            if (!entered) Enter(states[0]);
            if (playState != null)
            {
                var target = Find(playState);
                playState = null;
                if (target != null && (target != current || !float.IsNegativeInfinity(playTime))) Switch(target, playTime);
            }
            var s = current;
            time += Time.deltaTime * speed;
            foreach (var (at, method) in s.events)
            {
                float first = s.loop && s.length > 0 ? Math.Max(0, MathF.Floor(eventsDone / s.length)) * s.length + at : at;
                for (float t = first; t <= time; t += s.length)
                {
                    // A message with no receiver passes silently here, whereas Unity logs an error
                    // for an animation event no component receives.
                    if (t > eventsDone) gameObject.SendMessage(method, null, SendMessageOptions.DontRequireReceiver);
                    if (!s.loop || s.length <= 0) break;
                }
            }
            eventsDone = time;
            if (current != s || !entered) return;
            foreach (var b in BehavioursOf(s)) b.OnStateUpdate(this, Info(s), 0);
            for (int pass = 0; pass < 2; pass++)
                foreach (var tr in transitions)
                {
                    if (pass == 0 ? tr.from != AnyState || tr.to == s.name : tr.from != s.name) continue;
                    if (tr.exitTime && time < s.length) continue;
                    if (!Array.TrueForAll(tr.conditions, Check)) continue;
                    var target = Find(tr.to);
                    if (target == null) continue;
                    foreach (var c in tr.conditions) triggers.Remove(c);
                    // Switches at once, whereas Unity by default blends over a transition duration
                    // during which both states play.
                    Switch(target);
                    return;
                }
        }

        bool Check(string c)
        {
            foreach (var op in new[] { "==", "!=", ">", "<" })
            {
                int i = c.IndexOf(op, StringComparison.Ordinal);
                if (i < 0) continue;
                float v = Get(c.Substring(0, i).Trim()), x = float.Parse(c.Substring(i + op.Length), CultureInfo.InvariantCulture);
                return op == "==" ? v == x : op == "!=" ? v != x : op == ">" ? v > x : v < x;
            }
            if (c.StartsWith("!")) return Get(c.Substring(1).Trim()) == 0;
            return triggers.Contains(c) || Get(c) != 0;
        }

        void OnDisable()
        {
            entered = false;
            current = null;
            values.Clear();
            triggers.Clear();
        }
    }
}
