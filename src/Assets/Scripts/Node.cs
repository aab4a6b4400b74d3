/*
 * Wraps a Unity GameObject and caches its Transform, so position, rotation, axes, scale, parent,
 * name and layer can be read and set through short properties. The constructors create an empty
 * object, wrap an existing one or create a built-in primitive. The go setter keeps the cached
 * Transform in step with the object. The mesh and collider helpers add components to the wrapped
 * object.
 */
using UnityEngine;

public class Node
{
    private GameObject _go;
    private Transform transf;

    public Node()
    {
        _go = new GameObject();
        transf = _go.transform;
    }
    public Node(GameObject ___go)
    {
        _go = ___go;
        transf = _go.transform;
    }
    public Node(PrimitiveType shape)
    {
        _go = GameObject.CreatePrimitive(shape);
        transf = _go.transform;
    }
    /// <summary>
    /// Unity destroys the object at the end of the frame, but this Node keeps its references, so
    /// later calls reach a destroyed object.
    /// </summary>
    public void destroy()
    {
        MonoBehaviour.Destroy(_go);
    }
    public GameObject go
    {
        get
        {
            return _go;
        }
        set
        {
            _go = value;
            // Setting null clears the cached Transform, so every Transform-backed property then
            // throws until another object is set.
            transf = value != null ? value.transform : null;
        }
    }
    /// <summary>
    /// The shared assets are referenced rather than copied, so changing them affects every object
    /// that uses them.
    /// </summary>
    public void addmesh(Mesh mesh,Material mat)
    {
        _go.AddComponent<MeshRenderer>().sharedMaterial = mat;
        _go.AddComponent<MeshFilter>().sharedMesh = mesh;
    }
    public void swapmesh(Mesh mesh)
    {
        // Needs a MeshFilter already present, for example from addmesh; otherwise GetComponent
        // returns null and this assignment throws.
        _go.GetComponent<MeshFilter>().sharedMesh = mesh;
    }
    public void addboxcollider(Vector3 scale, Vector3 pos)
    {
        var col = _go.AddComponent<BoxCollider>();
        // pos and scale set the collider's own centre and size in local space, not the
        // Transform's.
        col.center = pos;
        col.size = scale;
    }
    public Vector3 pos
    {
        get
        {
            return transf.position;
        }
        set
        {
            transf.position = value;
        }
    }
    public Vector3 localpos
    {
        get
        {
            return transf.localPosition;
        }
        set
        {
            transf.localPosition = value;
        }
    }

    public Quaternion rot
    {
        get
        {
            return transf.rotation;
        }
        set
        {
            transf.rotation = value;
        }
    }
    public Quaternion localrot
    {
        get
        {
            return transf.localRotation;
        }
        set
        {
            transf.localRotation = value;
        }
    }
    public Vector3 localeuler
    {
        get
        {
            return transf.localEulerAngles;
        }
        set
        {
            transf.localEulerAngles = value;
        }
    }
    public Vector3 euler
    {
        get
        {
            return transf.eulerAngles;
        }
        set
        {
            transf.eulerAngles = value;
        }
    }
    public Transform parent
    {
        get
        {
            return transf.parent;
        }
        set
        {
            transf.parent = value;
        }
    }
    public Vector3 fwd
    {
        get
        {
            return transf.forward;
        }
        set
        {
            // Setting fwd rotates the object so that its forward axis points along the vector;
            // right and up below work the same way.
            transf.forward = value;
        }
    }
    public Vector3 right
    {
        get
        {
            return transf.right;
        }
        set
        {
            transf.right = value;
        }
    }
    public Vector3 up
    {
        get
        {
            return transf.up;
        }
        set
        {
            transf.up = value;
        }
    }
    public Vector3 scale
    {
        get
        {
            // This is the local scale, relative to the parent, not the world scale.
            return transf.localScale;
        }
        set
        {
            transf.localScale = value;
        }
    }
    public string name
    {
        get
        {
            return _go.name;
        }
        set
        {
            _go.name = value;
        }
    }
    public int layer
    {
        get
        {
            return _go.layer;
        }
        set
        {
            _go.layer = value;
        }
    }
}
