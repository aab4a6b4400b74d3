/*
 * Component with only an empty constructor, so it adds no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class MyScrollView : MonoBehaviour
{
    public MyScrollView()
    {

    }
}
