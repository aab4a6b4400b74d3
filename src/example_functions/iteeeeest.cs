/*
 * Serializable base class with an empty virtual init, which teest overrides to log "success".
 */
using System;
using UnityEngine;

[Serializable]
public class Iteeeeest
{
    public virtual void init()
    {

    }
}
[Serializable]
public class teest:Iteeeeest
{
    public override void init()
    {
        Debug.Log("success");
    }
}
