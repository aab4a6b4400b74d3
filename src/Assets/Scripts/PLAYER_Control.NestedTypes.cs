/*
 * Nested data holders for the player controller: a cached ship inventory slot, the state of what
 * the player is interacting with, and a queued pop-up text entry. Each class holds only fields,
 * and several default to -1 to mark an unset id or position.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.Events;

public partial class PLAYER_Control : MonoBehaviour {

    private class CachedShipInv
    {
        public int count;
        public UnityEngine.UI.Text textcount;
        public GameObject go;
        public RectTransform tr;

        /// <summary>
        /// -1 marks that no position has been cached yet.
        /// </summary>
        public int cachedx = -1;
        public int cachedy = -1;
        public int taborder = 1000;
    }

    public class InteractData
    {
        /// <summary>
        /// -1 marks no entity, and the block, button and subcomponent ids use the same default.
        /// </summary>
        public int entityid = -1;
        public int entitytype;
        public int type;

        public int blockid = -1;
        public int blocktype = -1;

        public int buttonid = -1;
        public int buttontype = -1;
        public int buttonstate = -1;

        public int subcompid = -1;

        public bool isinteracting;
        public bool activeinv;
        public bool activemissdia;
        public bool activecraft;
        public bool isnpc;

        public float distance = 100;
        public string crosshair = "c_default";

        public Vector3 hullhit1;
        public Vector3 hullhit2;

        public int replenishfhelditemindex;
    }

    private class PopUpTextTask
    {
        public string text;
        public bool leftalign;
        public float time;
        public int offset;
    }
}
