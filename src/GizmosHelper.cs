/*
 * Holds a list of shapes that callers add or clear, and draws all of them whenever the editor
 * draws gizmos. GizmoCircle computes its outline points once, in its constructor, so each draw
 * only joins them with lines.
 */
using System.Collections.Generic;
using UnityEngine;

public class GizmosHelper : SingletonGameObject<GizmosHelper>
{
    public abstract class GizmoShape
    {
        public abstract void Draw();
    }

    public class GizmoCircle : GizmoShape
    {
        private Vector3[] m_points;
        private Color m_color = Color.white;
        private Vector3 m_position = Vector3.zero;
        private Vector3 m_normal = Vector3.up;
        private float m_radius = 1;
        private int m_radialPointsCount = 30;

        public GizmoCircle(Color color, Vector3 position, Vector3 normal, float radius, int radialPointsCount = 30)
        {
            m_color = color;
            m_position = position;
            m_normal = normal;
            m_radius = radius;
            m_radialPointsCount = radialPointsCount;
            m_points = new Vector3[m_radialPointsCount];

            for (int i = 0; i < m_radialPointsCount; i++)
            {
                // The angle step is 2π/n; with the default 30 points, the points are 12 degrees
                // apart.
                float ang = 2 * Mathf.PI / m_radialPointsCount * i;
                float newX = m_position.x + m_radius * Mathf.Cos(ang);
                float newZ = m_position.z + m_radius * Mathf.Sin(ang);
                // Solves the plane equation normal·(point − position) = 0 for y, so every point
                // lies on the plane through position with that normal. This divides by normal.y,
                // which must be non-zero. With the default up normal, y equals position.y and the
                // circle is flat. Because x and z always trace a circle of the given radius, a
                // tilted plane stretches the loop.
                float newY = (m_normal.x * m_position.x - m_normal.x * newX + m_normal.y * m_position.y + m_normal.z * m_position.z - m_normal.z * newZ) / m_normal.y;

                m_points[i] = new Vector3(newX, newY, newZ);
            }
        }

        public override void Draw()
        {
            Gizmos.color = m_color;
            for (int i = 0; i < m_radialPointsCount; ++i)
            {
                // The modulo joins the last point back to the first, closing the loop.
                Gizmos.DrawLine(m_points[i], m_points[(i + 1) % m_radialPointsCount]);
            }
        }
    }

    private List<GizmoShape> m_shapes = new List<GizmoShape>();

    /// <summary>
    /// Adds the specified shape to draw gizmos.
    /// </summary>
    public void AddShape(GizmoShape shape)
    {
        m_shapes.Add(shape);
    }

    /// <summary>
    /// Clears the drawable shapes list.
    /// </summary>
    public void ClearAllShapes()
    {
        m_shapes.Clear();
    }

    /// <summary>
    /// Callback to draw gizmos that are pickable and always drawn.
    /// </summary>
    private void OnDrawGizmos()
    {
        foreach (GizmoShape shape in m_shapes)
        {
            shape.Draw();
        }
    }
}
