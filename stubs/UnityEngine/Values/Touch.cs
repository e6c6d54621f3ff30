// Part of the stand-in for the UnityEngine engine.
namespace UnityEngine
{
    // One finger on the screen (Input.touches).
    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Ended = 3
    }
}
