// Part of the stand-in for the UnityEngine engine.
using System.Globalization;

namespace UnityEngine
{
    // Rectangle from (x, y) with width and height; y grows downwards on screen.
    public struct Rect
    {
        float m_x, m_y, m_width, m_height;

        public Rect(float x, float y, float width, float height) { m_x = x; m_y = y; m_width = width; m_height = height; }

        public float x { get { return m_x; } set { m_x = value; } }
        public float y { get { return m_y; } set { m_y = value; } }
        public float width { get { return m_width; } set { m_width = value; } }
        public float height { get { return m_height; } set { m_height = value; } }

        public float left => m_x;
        public float top => m_y;

        // Setting a min or max edge moves only that edge.
        public float xMin { get { return m_x; } set { float max = xMax; m_x = value; m_width = max - value; } }
        public float yMin { get { return m_y; } set { float max = yMax; m_y = value; m_height = max - value; } }
        public float xMax { get { return m_x + m_width; } set { m_width = value - m_x; } }
        public float yMax { get { return m_y + m_height; } set { m_height = value - m_y; } }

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
