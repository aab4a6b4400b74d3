using System.Collections.Generic;
using UnityEngine;

// Helpers the game calls on dictionaries and the object tree.
public static class OtherExtensions {
  // true when the key existed and its value was overwritten
  public static bool AddOrOverwrite<K, V>(this Dictionary<K, V> dict, K key, V value) {
    bool existed = dict.ContainsKey(key);
    dict[key] = value;
    return existed;
  }

  public static V GetAndRemove<K, V>(this Dictionary<K, V> dict, K key) {
    V value = dict[key];
    dict.Remove(key);
    return value;
  }

  // first value in the dictionary's order, default when empty
  public static V GetFirst<K, V>(this Dictionary<K, V> dict) {
    foreach (V value in dict.Values) return value;
    return default(V);
  }

  public static V[] ToValueArray<K, V>(this Dictionary<K, V> dict) {
    V[] values = new V[dict.Count];
    dict.Values.CopyTo(values, 0);
    return values;
  }

  // keeps the template child(ren) of a list
  public static void destroyChildrenExceptFirst(this Transform parent) { destroychildrenfrom(parent, 1); }
  public static void destroyChildrenExceptFirstTwo(this Transform parent) { destroychildrenfrom(parent, 2); }
  static void destroychildrenfrom(Transform parent, int keep) {
    for (int i = keep; i < parent.childCount; i++) Object.Destroy(parent.GetChild(i).gameObject);
  }

  // descendant of that name, depth first; null when none
  public static GameObject FindInChildrenRecursive(this GameObject go, string name) {
    foreach (Transform child in go.transform) {
      if (child.name == name) return child.gameObject;
      GameObject found = child.gameObject.FindInChildrenRecursive(name);
      if (found != null) return found;
    }
    return null;
  }
}
