// Stand-in for UnityEngine.LayerMask: a bit mask of the 32 layers and the names of the layers.
// The project's layer settings are not part of the source, so this stand-in holds the table: Unity's
// built-in layers, and the layers the game names, at the numbers its code also uses directly
// (11 buttons, 12 items, 13 hooks, 17 asteroids, 23 Shield, 31 ore).
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] names = {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "OtherPlayer", "ShipHull", "Button", "Item", "HookGun", "ShipInt", "ShipWall",
            "ShipIntNoCol", "Asteroid", "Effect", "Planet", "Vehicle", "ShipRB", "VehicleRB", "Shield",
            "Build", "ShipLOD", "", "", "", "", "", "Ore" };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(names, layerName);
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l != -1) mask |= 1 << l;
            }
            return mask;
        }
    }
}
