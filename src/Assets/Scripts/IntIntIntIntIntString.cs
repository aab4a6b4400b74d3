/*
 * Plain holder of five integers and a string identifier.
 */
using UnityEngine;

internal class IntIntIntIntIntString
{
    public int type;
    public int id;
    public int comp;
    public int index;
    public int btnid;
    public string identifier;
}
