// Stands in for Karcero's helpers (Karcero.Engine.Helpers): walking distances over a map.
using System.Collections.Generic;
using Karcero.Engine.Models;

namespace Karcero.Engine.Helpers
{
    public static class MapHelpers
    {
        // Steps from start to every cell (row * Width + column), walking up/down/left/right over cells
        // that are neither None nor Obstacle; -1 where start cannot reach.
        public static int[] WalkDistances<T>(this Map<T> map, T start) where T : Cell, new()
        {
            int[] distances = new int[map.Width * map.Height];
            for (int i = 0; i < distances.Length; i++)
            {
                distances[i] = -1;
            }
            Queue<T> queue = new Queue<T>();
            distances[start.Row * map.Width + start.Column] = 0;
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                T cell = queue.Dequeue();
                int next = distances[cell.Row * map.Width + cell.Column] + 1;
                foreach (T other in map.GetAllAdjacentCells(cell, false))
                {
                    int index = other.Row * map.Width + other.Column;
                    if (distances[index] < 0 && other.Terrain != TerrainType.None && other.Terrain != TerrainType.Obstacle)
                    {
                        distances[index] = next;
                        queue.Enqueue(other);
                    }
                }
            }
            return distances;
        }
    }
}
