using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Data_Items
{
	public Data_Item[] items = new Data_Item[0];
}
