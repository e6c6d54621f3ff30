// Part of the stand-in for the UnityEngine engine.
using System.Globalization;

namespace UnityEngine
{
    // Rectangle from (x, y) with width and height; y grows downwards on screen.
    public struct Rect
    {
        float m_x, m_y, m_width, m_height;

        public Rect(float x, float y, float width, float height) { m_x = x; m_y = y; m_width = width; m_height = height; }

        public float x => m_x;
        public float y => m_y;
        public float width => m_width;
        public float height => m_height;
        public float left => m_x;
        public float top => m_y;
        public float xMin => m_x;
        public float yMin => m_y;
        public float xMax => m_x + m_width;
        public float yMax => m_y + m_height;
        public Vector2 center => new Vector2(m_x + m_width / 2f, m_y + m_height / 2f);

        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "(x:" + m_x.ToString("F2", c) + ", y:" + m_y.ToString("F2", c) + ", width:" + m_width.ToString("F2", c)
                + ", height:" + m_height.ToString("F2", c) + ")";
        }
    }

    // Edge sizes of a box (GUIStyle margin and padding).
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
}
