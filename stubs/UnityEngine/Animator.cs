// Stand-in for UnityEngine.Animator: keeps its parameters (bools, pending triggers); nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        HashSet<string> triggers = new HashSet<string>();
        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);
        public void SetBool(string name, bool value) => bools[name] = value;
        internal override Object clone(Dictionary<object, object> map)
        {
            var c = (Animator)base.clone(map);
            c.bools = new Dictionary<string, bool>(bools);
            c.triggers = new HashSet<string>(triggers);
            return c;
        }
    }
}
