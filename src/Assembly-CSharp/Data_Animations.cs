using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Data_Animations
{
	public Data_Animation[] animations = new Data_Animation[0];
}
