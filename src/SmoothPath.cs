/*
 * Smooths a polyline while keeping both endpoints fixed. Create repeatedly halves every segment
 * and then pulls each interior original point toward its neighbours. Uniformify applies one pass
 * of the same 1/4, 1/2, 1/4 weighting without subdividing. With 0 subdivisions, Create returns an
 * unchanged copy of the input.
 */
namespace ShapeWalker
{
    using System;
    using UnityEngine;

    public static class SmoothPath
    {
        public static Vector2[] Create(Vector2[] path, int subdivisions)
        {
            if (subdivisions < 0)
                throw new ArgumentOutOfRangeException("subdivisions");

            Vector2[] closedPath = (Vector2[])path.Clone();

            for (int i = 0; i < subdivisions; i++)
            {
                closedPath = SubdividePath(closedPath);

                // After subdividing, odd indices are midpoints and even indices are original
                // points, so j+1 visits each interior original point and never an endpoint.
                for (int j = 1; j + 2 < closedPath.Length; j += 2)
                    SmoothPairOnPath(ref closedPath, j);
            }

            return closedPath;
        }

        public static Vector2[] Uniformify(Vector2[] path)
        {
            Vector2[] newpath = new Vector2[path.Length];

            newpath[0] = path[0];
            newpath[path.Length - 1] = path[path.Length - 1];

            // Reads only from the input array, so points already rewritten do not affect their
            // neighbours.
            for (int i = 1; i + 1 < path.Length; i++)
                newpath[i] = (path[i - 1] + path[i + 1]) / 4 + path[i] / 2;

            return newpath;
        }

        private static void SmoothPairOnPath(ref Vector2[] path, int index)
        {
            // With neighbours (0,0) and (2,0) and a middle point (1,2), the result is (0.5,0) +
            // (0.5,1) = (1,1).
            Vector2 center = (path[index] + path[index + 2]) / 4;

            Vector2 newPosition = center + path[index + 1] / 2;
            path[index + 1] = newPosition;
        }

        /// <summary>
        /// Делит каждый сегмент пути на два, и приводит к такому виду c d e где d - новая точка.
        /// </summary>
        private static Vector2[] SubdividePath(Vector2[] path)
        {
            // n points give n-1 segments, and each gains one midpoint, so [A,B] becomes
            // [A,(A+B)/2,B].
            var newPath = new Vector2[path.Length * 2 - 1];

            newPath[0] = path[0];

            for (int i = 1; i < path.Length; i++)
            {
                int index = i * 2;
                newPath[index] = path[i];
                newPath[index - 1] = (newPath[index] + newPath[index - 2]) / 2;
            }

            return newPath;
        }
    }

}
