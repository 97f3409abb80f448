// Stand-in for UnityStandardAssets.CrossPlatformInput: named virtual axes set by on-screen controls, read with GetAxis.
using System.Collections.Generic;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        private static readonly Dictionary<string, VirtualAxis> _axes = new Dictionary<string, VirtualAxis>();

        public class VirtualAxis
        {
            public string name { get; private set; }
            public float GetValue { get; private set; }

            public VirtualAxis(string name) => this.name = name;

            public void Update(float value) => GetValue = value;

            public void Remove()
            {
                if (_axes.TryGetValue(name, out var a) && a == this)
                    _axes.Remove(name);
            }
        }

        /// <summary>A later axis of the same name replaces the earlier one.</summary>
        public static void RegisterVirtualAxis(VirtualAxis axis) => _axes[axis.name] = axis;

        public static float GetAxis(string name) => _axes.TryGetValue(name, out var a) ? a.GetValue : 0f;
    }
}
