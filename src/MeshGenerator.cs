/*
 * Builds Unity meshes for a closed cylinder and for a ring (a thick-walled tube), each with
 * optional bottom and top caps. The Create methods fill a new mesh through the matching Fill
 * method, then put it in a new GameObject with a MeshFilter and a MeshRenderer using the given
 * material. Each Fill method writes one vertex set for the walls, a copy of it for the caps, and a
 * few seam vertices, then indexes them into triangles. Wall UVs advance by a fixed step per radial
 * point, so the texture repeats around the side rather than stretching once over it.
 */
using UnityEngine;

public static class MeshGenerator
{
    /// <summary>
    /// The mesh is created here and set as sharedMesh, so passing that same mesh back to
    /// FillWithCylinderMesh later reshapes this object in place.
    /// </summary>
    public static GameObject CreateCylinder(float height, float radius, int radialPointsCount, Material material, float uvTilingStepXAxis, float uvTilingStepYAxis, bool fillLowerPlane = true, bool fillHigherPlane = true)
    {
        Mesh mesh = new Mesh();
        FillWithCylinderMesh(mesh, height, radius, radialPointsCount, material, uvTilingStepXAxis, uvTilingStepYAxis, fillLowerPlane, fillHigherPlane);

        GameObject gameObject = new GameObject();
        MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
        meshFilter.sharedMesh = mesh;
        MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = material;

        return gameObject;
    }

    /// <summary>
    /// Wraps the mesh the same way as CreateCylinder; the two radii only place the outer and inner
    /// wall circles.
    /// </summary>
    public static GameObject CreateRing(float height, float outerRadius, float innerRadius, int radialPointsCount, Material material, float uvTilingStepXAxis, float uvTilingStepYAxis, bool fillLowerPlane = true, bool fillHigherPlane = true)
    {
        Mesh mesh = new Mesh();
        FillWithRingMesh(mesh, height, outerRadius, innerRadius, radialPointsCount, material, uvTilingStepXAxis, uvTilingStepYAxis, fillLowerPlane, fillHigherPlane);

        GameObject gameObject = new GameObject();
        MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
        meshFilter.sharedMesh = mesh;
        MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = material;

        return gameObject;
    }

    /// <summary>
    /// Vertex layout for n = radialPointsCount: 0 is the bottom center, 1..n the bottom rim, n+1
    /// the top center, n+2..2n+1 the top rim; 2n+2..4n+3 repeat that block for the caps; 4n+4..4n+7
    /// are seam copies. For n = 4 that is 24 vertices.
    /// </summary>
    public static void FillWithCylinderMesh(Mesh mesh, float height, float radius, int radialPointsCount, Material material, float uvTilingStepXAxis, float uvTilingStepYAxis, bool fillLowerPlane = true, bool fillHigherPlane = true)
    {
        // Clearing first drops the old triangles, so a reused mesh can take a shorter vertex array
        // without old indices falling out of range.
        mesh.Clear();

        int verticesCount = (radialPointsCount * 2 + 2) * 2; // x2 because of separate vertices for side and cap planes

        // VERTICES
        Vector3[] vertices = new Vector3[verticesCount + 4]; // add 4 duplicates because of UV mapping
        Vector2[] uv = new Vector2[verticesCount + 4]; // add 4 duplicates because of UV mapping

        // center points
        vertices[0] = new Vector3(0.0f, 0.0f, 0.0f);
        uv[0] = new Vector2(0.5f, 0.5f);

        vertices[radialPointsCount + 1] = new Vector3(0.0f, height, 0.0f);
        uv[radialPointsCount + 1] = new Vector2(0.5f, 0.5f);

        float uXTiling = 0;

        for (int i = 0; i < radialPointsCount; i++)
        {
            // Angles step by 2π/n starting at 0, so point n would repeat point 0 and is left out;
            // n = 4 gives 0, π/2, π and 3π/2 on the XZ plane.
            float angle = ((float)i / (float)radialPointsCount) * 2.0f * Mathf.PI;

            vertices[i + 1] = new Vector3(radius * Mathf.Cos(angle), 0.0f, radius * Mathf.Sin(angle));
            vertices[radialPointsCount + 2 + i] = new Vector3(radius * Mathf.Cos(angle), height, radius * Mathf.Sin(angle));

            // The bottom rim gets v = 0 and the top rim v = uvTilingStepYAxis, so one wall height
            // spans that much texture vertically.
            uv[i + 1] = new Vector2(uXTiling, 0.0f);
            uv[radialPointsCount + 2 + i] = new Vector2(uXTiling, uvTilingStepYAxis);

            // With n = 4 and a step of 0.25 the rim reads u = 0, 0.25, 0.5, 0.75, and u ends at 1.
            uXTiling += uvTilingStepXAxis;
        }

        // add 4 duplicates because of UV mapping
        vertices[verticesCount + 0] = vertices[1];
        // The seam copies sit on the first bottom and top rim points but carry u = n * step, so
        // the closing segment runs from (n-1) * step to n * step instead of jumping back to 0. The
        // pair at +0/+1 serves the wall and +2/+3 the caps, so each gets its own normal.
        vertices[verticesCount + 1] = vertices[radialPointsCount + 1 + 1];
        vertices[verticesCount + 2] = vertices[1];
        vertices[verticesCount + 3] = vertices[radialPointsCount + 1 + 1];

        uv[verticesCount + 0] = new Vector2(uXTiling, 0.0f);
        uv[verticesCount + 1] = new Vector2(uXTiling, uvTilingStepYAxis);
        uv[verticesCount + 2] = new Vector2(uXTiling, 0.0f);
        uv[verticesCount + 3] = new Vector2(uXTiling, uvTilingStepYAxis);

        // Caps use their own vertex copies so RecalculateNormals gives them flat normals instead
        // of averaging them with the wall; the copies keep the rim's UVs.
        for (int i = 0; i < radialPointsCount * 2 + 2; ++i)
        {
            vertices[radialPointsCount * 2 + 2 + i] = vertices[i];
            uv[radialPointsCount * 2 + 2 + i] = uv[i];
        }

        // TRIANGLES
        int trianglesCount = radialPointsCount * (2 + (fillLowerPlane ? 1 : 0) + (fillHigherPlane ? 1 : 0));
        // Count is 2n wall triangles plus n per requested cap; n = 4 with both caps gives 16
        // triangles, 48 indices.
        int[] triangles = new int[trianglesCount * 3];

        for (int i = 0; i < radialPointsCount; i++)
        {
            // Wall quad i fills slots 6i..6i+5 as two triangles, and the last quad uses the seam
            // copies: n = 4, i = 3 gives (20, 4, 9) and (20, 9, 21) instead of reusing 1 and 6.
            triangles[i * 6 + 0] = i != radialPointsCount - 1 ? i + 2 : verticesCount;
            triangles[i * 6 + 1] = i + 1;
            triangles[i * 6 + 2] = radialPointsCount + 2 + i;

            triangles[i * 6 + 3] = i != radialPointsCount - 1 ? i + 2 : verticesCount;
            triangles[i * 6 + 4] = radialPointsCount + 2 + i;
            triangles[i * 6 + 5] = i != radialPointsCount - 1 ? radialPointsCount + 2 + i + 1 : verticesCount + 1;
        }

        if (fillLowerPlane)
        {
            int lowerTrianglesStartIndex = 3 * radialPointsCount * 2;
            for (int i = 0; i < radialPointsCount; ++i)
            {
                // Fans around the cap-copy center 2n+2 over cap rim points 2n+3..3n+2; the last
                // triangle closes on seam copy 4n+6, because 3n+3 is already the top center.
                triangles[lowerTrianglesStartIndex + i*3] = i != radialPointsCount - 1 ? radialPointsCount * 2 + 2 + i + 2 : verticesCount + 2; // next point
                triangles[lowerTrianglesStartIndex + i*3 + 1] = radialPointsCount * 2 + 2; // center point
                triangles[lowerTrianglesStartIndex + i*3 + 2] = radialPointsCount * 2 + 2 + i + 1; // current point
            }            
        }

        if (fillHigherPlane)
        {
            // The upper cap follows the lower cap's 3n indices only when that cap was written, so
            // the index array has no gaps.
            int higherTrianglesStartIndex = 3 * radialPointsCount * 2 + (fillLowerPlane ? 3 * radialPointsCount : 0);
            for (int i = 0; i < radialPointsCount; ++i)
            {
                // The cap-copy top center is 3n+3 and its rim 3n+4..4n+3. The order current,
                // center, next reverses the lower cap's, so the two caps face opposite ways, and
                // the last triangle uses 4n+7 because 4n+4 belongs to the wall seam.
                triangles[higherTrianglesStartIndex + i * 3] = radialPointsCount * 2 + 2 + radialPointsCount + 2 + i; // current point
                triangles[higherTrianglesStartIndex + i*3 + 1] = radialPointsCount * 2 + 2 + radialPointsCount + 1; // center point
                triangles[higherTrianglesStartIndex + i*3 + 2] = i != radialPointsCount - 1 ? radialPointsCount * 2 + 2 + radialPointsCount + 2 + i + 1 : verticesCount + 3; // next point
            }
        }

        // final assigment
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        // Normals come from the triangles each vertex belongs to, so cap copies, used only by cap
        // triangles, get the flat cap normal instead of a blend with the wall.
        mesh.RecalculateNormals();
        // uv needs one entry per vertex, which holds because both arrays have verticesCount + 4
        // entries.
        mesh.uv = uv;
    }

    /// <summary>
    /// Vertex layout for n = radialPointsCount: 0..n-1 outer bottom, n..2n-1 outer top, 2n..3n-1
    /// inner bottom, 3n..4n-1 inner top; 4n..8n-1 repeat these for the caps; 8n..8n+7 are seam
    /// copies. There are no center points, and n = 4 gives 40 vertices.
    /// </summary>
    public static void FillWithRingMesh(Mesh mesh, float height, float outerRadius, float innerRadius, int radialPointsCount, Material material, float uvTilingStepXAxis, float uvTilingStepYAxis, bool fillLowerPlane = true, bool fillHigherPlane = true)
    {
        mesh.Clear();

        int verticesCount = radialPointsCount * 4 * 2; // x2 because of separate vertices for side and cap planes

        // VERTICES
        Vector3[] vertices = new Vector3[verticesCount + 8];
        Vector2[] uv = new Vector2[verticesCount + 8];

        float uXTiling = 0;

        for (int i = 0; i < radialPointsCount; i++)
        {
            float angle = ((float)i / (float)radialPointsCount) * 2.0f * Mathf.PI;

            vertices[i] = new Vector3(outerRadius * Mathf.Cos(angle), 0.0f, outerRadius * Mathf.Sin(angle));
            vertices[radialPointsCount + i] = new Vector3(outerRadius * Mathf.Cos(angle), height, outerRadius * Mathf.Sin(angle));

            vertices[radialPointsCount * 2 + i] = new Vector3(innerRadius * Mathf.Cos(angle), 0.0f, innerRadius * Mathf.Sin(angle));
            vertices[radialPointsCount * 3 + i] = new Vector3(innerRadius * Mathf.Cos(angle), height, innerRadius * Mathf.Sin(angle));

            uv[i] = new Vector2(uXTiling, 0.0f);
            uv[radialPointsCount + i] = new Vector2(uXTiling, uvTilingStepYAxis);

            uv[radialPointsCount * 2 + i] = new Vector2(uXTiling, 0.0f);
            uv[radialPointsCount * 3 + i] = new Vector2(uXTiling, uvTilingStepYAxis);

            // Outer cap edges get v = 0 and inner cap edges v = uvTilingStepYAxis, so the texture
            // runs across the ring's width on both caps.
            uv[radialPointsCount * 4 + i] = new Vector2(uXTiling, 0.0f);
            uv[radialPointsCount * 4 + radialPointsCount + i] = new Vector2(uXTiling, 0.0f);
            uv[radialPointsCount * 4 + radialPointsCount * 2 + i] = new Vector2(uXTiling, uvTilingStepYAxis);
            uv[radialPointsCount * 4 + radialPointsCount * 3 + i] = new Vector2(uXTiling, uvTilingStepYAxis);

            uXTiling += uvTilingStepXAxis;
        }

        for (int i = 0; i < radialPointsCount * 4; ++i)
        {
            // Only positions are copied, because the cap UVs were already written in the loop
            // above.
            vertices[radialPointsCount * 4 + i] = vertices[i];
        }

        // add 8 duplicates because of UV mapping
        vertices[verticesCount + 0] = vertices[0];
        // Copies +0..+3 are the first outer-bottom, outer-top, inner-bottom and inner-top points
        // for the walls, and +4..+7 repeat them for the caps. All of them take u = n * step.
        vertices[verticesCount + 1] = vertices[radialPointsCount];
        vertices[verticesCount + 2] = vertices[radialPointsCount * 2];
        vertices[verticesCount + 3] = vertices[radialPointsCount * 3];

        vertices[verticesCount + 4] = vertices[0];
        vertices[verticesCount + 5] = vertices[radialPointsCount];
        vertices[verticesCount + 6] = vertices[radialPointsCount * 2];
        vertices[verticesCount + 7] = vertices[radialPointsCount * 3];

        uv[verticesCount + 0] = new Vector2(uXTiling, 0.0f);
        uv[verticesCount + 1] = new Vector2(uXTiling, uvTilingStepYAxis);
        uv[verticesCount + 2] = new Vector2(uXTiling, 0.0f);
        uv[verticesCount + 3] = new Vector2(uXTiling, uvTilingStepYAxis);
        uv[verticesCount + 4] = new Vector2(uXTiling, 0.0f);
        uv[verticesCount + 5] = new Vector2(uXTiling, 0.0f);
        uv[verticesCount + 6] = new Vector2(uXTiling, uvTilingStepYAxis);
        uv[verticesCount + 7] = new Vector2(uXTiling, uvTilingStepYAxis);

        // TRIANGLES
        int trianglesCount = radialPointsCount * (4 + (fillLowerPlane ? 2 : 0) + (fillHigherPlane ? 2 : 0));
        // Count is 4n wall triangles plus 2n per cap; n = 4 with both caps gives 32 triangles, 96
        // indices.
        int[] triangles = new int[trianglesCount * 3];

        for (int i = 0; i < radialPointsCount; i++)
        {
            // outer cylinder
            triangles[i * 6 + 0] = i != radialPointsCount - 1 ? i + 1 : verticesCount;
            triangles[i * 6 + 1] = i;
            triangles[i * 6 + 2] = radialPointsCount + i;

            triangles[i * 6 + 3] = i != radialPointsCount - 1 ? i + 1 : verticesCount;
            triangles[i * 6 + 4] = radialPointsCount + i;
            triangles[i * 6 + 5] = i != radialPointsCount - 1 ? radialPointsCount + i + 1 : verticesCount + 1;

            // inner cylinder
            triangles[radialPointsCount * 6 + i * 6 + 0] = radialPointsCount * 2 + i;
            // Inner wall quads start at slot 6n and swap the first two indices of each outer
            // triangle, so the two walls face opposite radial directions. The last quad closes on
            // 8n+2 and 8n+3.
            triangles[radialPointsCount * 6 + i * 6 + 1] = i != radialPointsCount - 1 ? radialPointsCount * 2 + i + 1 : verticesCount + 2;
            triangles[radialPointsCount * 6 + i * 6 + 2] = radialPointsCount * 2 + radialPointsCount + i;

            triangles[radialPointsCount * 6 + i * 6 + 3] = radialPointsCount * 2 + radialPointsCount + i;
            triangles[radialPointsCount * 6 + i * 6 + 4] = i != radialPointsCount - 1 ? radialPointsCount * 2 + i + 1 : verticesCount + 2;
            triangles[radialPointsCount * 6 + i * 6 + 5] = i != radialPointsCount - 1 ? radialPointsCount * 2 + radialPointsCount + i + 1 : verticesCount + 3;
        }

        if (fillLowerPlane)
        {
            // Starts after the 12n wall indices and bridges outer cap point 4n+i to inner cap
            // point 6n+i with two triangles.
            int lowerTrianglesStartIndex = 3 * radialPointsCount * 4;
            for (int i = 0; i < radialPointsCount; ++i)
            {
                triangles[lowerTrianglesStartIndex + i*6] = radialPointsCount * 3 * 2 + i; // current point inner cone
                triangles[lowerTrianglesStartIndex + i*6 + 1] = radialPointsCount * 2 * 2 + i; // current point outer cone
                triangles[lowerTrianglesStartIndex + i*6 + 2] = i != radialPointsCount - 1 ? radialPointsCount * 2 * 2 + i + 1 : verticesCount + 4; // next point outer cone

                triangles[lowerTrianglesStartIndex + i*6 + 3] = i != radialPointsCount - 1 ? radialPointsCount * 2 * 2 + i + 1 : verticesCount + 4; // next point outer cone
                // The last pair wraps to 8n+4 and 8n+6, because 5n and 7n already begin the top
                // edges' cap copies.
                triangles[lowerTrianglesStartIndex + i*6 + 4] = i != radialPointsCount - 1 ? radialPointsCount * 3 * 2 + i + 1 : verticesCount + 6; // next point inner cone
                triangles[lowerTrianglesStartIndex + i*6 + 5] = radialPointsCount * 3 * 2 + i; // current point inner cone
            }            
        }

        if (fillHigherPlane)
        {
            // The upper cap begins at index 12n, or at 18n when a lower cap was written.
            int higherTrianglesStartIndex = 3 * radialPointsCount * (4 + (fillLowerPlane ? 2 : 0));
            for (int i = 0; i < radialPointsCount; ++i)
            {
                // Uses top cap copies 5n+i and 7n+i, with the last two indices swapped relative to
                // the lower cap so it faces the other way; it wraps to 8n+5 and 8n+7.
                triangles[higherTrianglesStartIndex + i*6] = radialPointsCount * 3 * 2 + radialPointsCount + i; // current point inner cone
                triangles[higherTrianglesStartIndex + i*6 + 1] = i != radialPointsCount - 1 ? radialPointsCount * 2 * 2 + radialPointsCount + i + 1 : verticesCount + 5; // next point outer cone
                triangles[higherTrianglesStartIndex + i*6 + 2] = radialPointsCount * 2 * 2 + radialPointsCount + i; // current point outer cone

                triangles[higherTrianglesStartIndex + i*6 + 3] = i != radialPointsCount - 1 ? radialPointsCount * 2 * 2 + radialPointsCount + i + 1 : verticesCount + 5; // next point outer cone
                triangles[higherTrianglesStartIndex + i*6 + 4] = radialPointsCount * 3 * 2 + radialPointsCount + i; // current point inner cone
                triangles[higherTrianglesStartIndex + i*6 + 5] = i != radialPointsCount - 1 ? radialPointsCount * 3 * 2 + radialPointsCount + i + 1 : verticesCount + 7; // next point inner cone
            }
        }

        // final assigment
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.uv = uv;
    }
}
