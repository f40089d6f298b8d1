// Stand-in for the Unity engine: assets hold no data here; missing art is a blank placeholder.
namespace UnityEngine
{
    public class Sprite : Object { }
}
