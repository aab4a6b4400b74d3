using System;
using UnityEngine;

// An image of the content (0Images.json); a mod's image comes as file bytes.
[Serializable]
public class Data_Image {
  public string identifier;
  public string path; // file in the mod's folder
  public byte[] bytes;
  public string _pathformp = ""; // path relative to the game folder, for clients
  [NonSerialized] public Sprite sprite;
}

[Serializable]
public class Data_Images {
  public Data_Image[] images = new Data_Image[0];
}

// A sound: vanilla clips from Resources, a mod's mp3 decoded to 16 bit samples.
[Serializable]
public class Data_Audio {
  public string id;
  public byte[] bytes;
  public int channels = 1;
  public int frequency = 44100;
  public string _pathformp = "";
  [NonSerialized] public AudioClip clip;
}
