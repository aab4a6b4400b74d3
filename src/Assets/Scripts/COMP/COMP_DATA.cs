/*
 * Component that only stores arrays of scene references; it has no logic.
 */
using UnityEngine;

public class COMP_DATA : MonoBehaviour
{
    public GameObject[] go;
    public SpriteRenderer[] sprite;
    public SpriteMask[] mask;
    public TextMesh[] text;
    public Transform[] tr;
}
