// Stand-in for the Input System's UnityEngine.InputSystem.InputBinding: a binding of an action to a control path,
// also used as a mask whose groups pick the bindings that count.
using System;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        // As a mask: a binding matches when it carries one of the mask's ";"-separated groups.
        internal bool Matches(InputBinding binding)
        {
            if (groups == null)
            {
                return true;
            }
            var bindingGroups = (binding.groups ?? "").Split(';');
            foreach (var group in groups.Split(';'))
            {
                if (Array.Exists(bindingGroups, g => string.Equals(g, group, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
