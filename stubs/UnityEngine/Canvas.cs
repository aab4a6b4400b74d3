// Stand-in for UnityEngine.Canvas: it draws nothing.
namespace UnityEngine
{
    public class Canvas : Behaviour { }
}
