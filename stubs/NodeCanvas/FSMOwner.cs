// Stand-in for the NodeCanvas library (NodeCanvas.Framework, NodeCanvas.StateMachines,
// ParadoxNotion.Design): an owner that runs its state machine graph. The graph is the text
// resource "<script type name>.fsm" in the owner script's assembly, one line per state in
// priority order: "Condition [chance] -> Action [Action...]", a line without condition as the
// default, "end" to stop. Conditions (bool) and actions (IEnumerator) are the script's methods, and
// a chance (0 to 1) the script's float field, by name: such a line is taken on that share of the
// turns and stops no running actions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public class Graph : UnityEngine.Object { }
}

namespace NodeCanvas.StateMachines
{
    public class FSMOwner : MonoBehaviour
    {
        static readonly Dictionary<Type, string[][]> graphs = new Dictionary<Type, string[][]>();

        /// <summary>Runs the graph of the first script on the object that has one.</summary>
        public void StartBehaviour()
        {
            foreach (var script in GetComponents<MonoBehaviour>())
            {
                var lines = Load(script.GetType());
                if (lines == null) continue;
                var conditions = lines.Select(l => Condition(script, l[0])).ToArray();
                var actions = lines.Select(l => l.Skip(1).Select(a => a == "end" ? null : (Func<IEnumerator>)Delegate.CreateDelegate(typeof(Func<IEnumerator>), script, Method(script, a))).ToArray()).ToArray();
                script.StartCoroutine(Run(script, conditions, actions));
                return;
            }
            Debug.LogError("FSMOwner: no graph for " + name);
        }

        static MethodInfo Method(MonoBehaviour script, string name) =>
            script.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?? throw new MissingMethodException(script.GetType().Name, name);

        /// <summary>A line's condition, told whether the graph is taking a turn (or checking a running line).</summary>
        static Func<bool, bool> Condition(MonoBehaviour script, string text)
        {
            if (text == "") return null;
            var parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var holds = (Func<bool>)Delegate.CreateDelegate(typeof(Func<bool>), script, Method(script, parts[0]));
            if (parts.Length == 1) return turn => holds();
            var chance = script.GetType().GetField(parts[1]) ?? throw new MissingFieldException(script.GetType().Name, parts[1]);
            return turn => turn && holds() && UnityEngine.Random.value < (float)chance.GetValue(script);
        }

        static string[][] Load(Type type)
        {
            if (graphs.TryGetValue(type, out var lines)) return lines;
            using (var stream = type.Assembly.GetManifestResourceStream(type.Name + ".fsm"))
                lines = stream == null ? null : new StreamReader(stream).ReadToEnd().Split('\n')
                    .Select(l => l.Trim()).Where(l => l.Contains("->") && !l.StartsWith("#"))
                    .Select(l => l.Split("->")).Select(p => new[] { p[0].Trim() }.Concat(p[1].Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToArray())
                    .ToArray();
            return graphs[type] = lines;
        }

        /// <summary>The first line, above limit, whose condition holds or that has none; else limit.</summary>
        static int Pick(Func<bool, bool>[] conditions, int limit, bool turn)
        {
            for (int i = 0; i < limit; i++) if (conditions[i] == null || conditions[i](turn)) return i;
            return limit;
        }

        /// <summary>
        /// Picks a line when its actions end, a frame later; runs them in turn as coroutines on the
        /// script, and stops them at once when a line above turns true.
        /// </summary>
        static IEnumerator Run(MonoBehaviour script, Func<bool, bool>[] conditions, Func<IEnumerator>[][] actions)
        {
            while (true)
            {
                yield return null;
                int line = Pick(conditions, conditions.Length, true);
                if (line == conditions.Length) continue;
                bool cut = false;
                foreach (var action in actions[line])
                {
                    if (action == null) yield break;
                    var running = script.StartCoroutine(action());
                    do yield return null;
                    while (!running.done && !(cut = Pick(conditions, line, false) < line));
                    if (cut) { script.StopCoroutine(running); break; }
                }
            }
        }
    }
}

namespace ParadoxNotion.Design
{
    public class NameAttribute : System.Attribute { public NameAttribute(string name) { } }
    public class CategoryAttribute : System.Attribute { public CategoryAttribute(string name) { } }
}
