/*
 * Plain data class of public fields with no methods, so any code holding an instance can change
 * its values.
 */
using UnityEngine;

public class OreType 
{
    public string printname;
    public string item;
    public int chance;
    public int mindist;
    public int min;
    public int max;
    public int index;
    public int hp;
    public int chancemainore;
    public Color color;
    public Vector2 uv2offset;
}
