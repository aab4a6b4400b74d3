/*
 * Forwards physics collision-enter events to a single callback, which init must set before any
 * contact occurs.
 */
using UnityEngine;

public class OnCollissionEnter : MonoBehaviour
{
    DelegateOnCollissionEnter onevent;
    public void init(DelegateOnCollissionEnter callback)
    {
        onevent = callback;
    }

    void OnCollisionEnter(Collision collision)
    {
        onevent(collision);
    }
    public delegate void DelegateOnCollissionEnter(Collision collission);
}
