/*
 * Forwards trigger enter and exit events to one callback, with a flag saying which. init must run
 * before any trigger fires.
 */
using UnityEngine;

public class OnCollission : MonoBehaviour
{
    DelegateOnCollission onevent;
    public void init(DelegateOnCollission callback)
    {
        onevent = callback;
    }

    void OnTriggerEnter(Collider collision)
    {
        onevent(collision, true);
    }

    void OnTriggerExit(Collider collision)
    {
        onevent(collision, false);
    }

    public delegate void DelegateOnCollission(Collider collission, bool isenter);
}
