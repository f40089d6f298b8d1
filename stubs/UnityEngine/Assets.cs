// Stand-in for the Unity engine: assets hold no data here; missing art is a blank placeholder.
namespace UnityEngine
{
    public class Sprite : Object
    {
        /// <summary>The sprite's area of its texture, in pixels; empty for a blank placeholder.</summary>
        public Rect textureRect { get; set; }
        /// <summary>The sliced borders: left, bottom, right, top.</summary>
        public Vector4 border { get; set; }
        public Texture2D texture { get; set; } = new Texture2D();
    }

}
