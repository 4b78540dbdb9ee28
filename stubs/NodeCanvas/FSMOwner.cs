// Stand-in for the NodeCanvas library (NodeCanvas.Framework, NodeCanvas.StateMachines,
// ParadoxNotion.Design): an owner that runs its state machine graph.
using UnityEngine;

namespace NodeCanvas.Framework
{
    public class Graph : Object { }
}

namespace NodeCanvas.StateMachines
{
    public class FSMOwner : MonoBehaviour
    {
        public void StartBehaviour() { }
    }
}

namespace ParadoxNotion.Design
{
    public class NameAttribute : System.Attribute { public NameAttribute(string name) { } }
    public class CategoryAttribute : System.Attribute { public CategoryAttribute(string name) { } }
}
