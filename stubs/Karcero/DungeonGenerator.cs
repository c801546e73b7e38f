// Stands in for Karcero's dungeon generator (Karcero.Engine): rooms joined by corridors, stairways, and what lies in the rooms.
using System;
using System.Collections.Generic;
using Karcero.Engine.Helpers;
using Karcero.Engine.Models;

namespace Karcero.Engine
{
    public class DungeonGenerator<T> where T : Cell, new()
    {
        public DungeonConfigurationGenerator<T> GenerateA()
        {
            return new DungeonConfigurationGenerator<T>();
        }
    }

    public class DungeonConfigurationGenerator<T> where T : Cell, new()
    {
        int seed = Environment.TickCount;
        int width = 20;
        int height = 20;
        int roomCount = 1;
        int minRoomWidth = 3;
        int maxRoomWidth = 6;
        int minRoomHeight = 3;
        int maxRoomHeight = 6;
        double sparseness = 0.5;
        double randomness = 0.5;

        public DungeonConfigurationGenerator<T> WithSeed(int value)
        {
            seed = value;
            return this;
        }

        // width: columns, height: rows.
        public DungeonConfigurationGenerator<T> DungeonOfSize(int width, int height)
        {
            this.width = width;
            this.height = height;
            return this;
        }

        public DungeonConfigurationGenerator<T> WithRoomCount(int count)
        {
            roomCount = count;
            return this;
        }

        public DungeonConfigurationGenerator<T> WithRoomSize(int minWidth, int maxWidth, int minHeight, int maxHeight)
        {
            minRoomWidth = minWidth;
            maxRoomWidth = maxWidth;
            minRoomHeight = minHeight;
            maxRoomHeight = maxHeight;
            return this;
        }

        // Share (0..1) of the extra corridors (beyond those that join every room) that are left out.
        public DungeonConfigurationGenerator<T> WithSparseness(double value)
        {
            sparseness = value;
            return this;
        }

        // Chance (0..1) that a corridor bends before it has run its full length along one axis.
        public DungeonConfigurationGenerator<T> WithRandomness(double value)
        {
            randomness = value;
            return this;
        }

        // A random dungeon: rooms (row, column, rows, columns) inside a one-cell border, joined by corridors.
        public Map<T> Now()
        {
            Random random = new Random(seed);
            Map<T> map = new Map<T>(width, height);
            int maxW = Math.Min(maxRoomWidth, width - 2);
            int maxH = Math.Min(maxRoomHeight, height - 2);
            int minW = Math.Min(minRoomWidth, maxW);
            int minH = Math.Min(minRoomHeight, maxH);
            List<int[]> rooms = new List<int[]>();
            for (int attempt = 0; rooms.Count < roomCount && attempt < 100 * Math.Max(roomCount, 1); attempt++)
            {
                int w = random.Next(minW, maxW + 1);
                int h = random.Next(minH, maxH + 1);
                int[] room = { random.Next(1, height - h), random.Next(1, width - w), h, w };
                // keep a wall of at least one cell between rooms
                if (!rooms.Exists(o => room[0] <= o[0] + o[2] && o[0] <= room[0] + room[2] && room[1] <= o[1] + o[3] && o[1] <= room[1] + room[3]))
                {
                    rooms.Add(room);
                }
            }
            List<T> roomCells = new List<T>();
            foreach (int[] room in rooms)
            {
                for (int r = room[0]; r < room[0] + room[2]; r++)
                {
                    for (int c = room[1]; c < room[1] + room[3]; c++)
                    {
                        T cell = map.GetCell(r, c);
                        cell.Terrain = TerrainType.Room;
                        roomCells.Add(cell);
                    }
                }
            }
            // every room joins the nearest earlier one; with chance 1 - sparseness also a random other earlier one
            for (int i = 1; i < rooms.Count; i++)
            {
                int nearest = 0;
                for (int j = 1; j < i; j++)
                {
                    if (Distance(rooms[i], rooms[j]) < Distance(rooms[i], rooms[nearest]))
                    {
                        nearest = j;
                    }
                }
                Dig(map, random, rooms[i], rooms[nearest]);
                if (i > 1 && random.NextDouble() >= sparseness)
                {
                    Dig(map, random, rooms[i], rooms[random.Next(i)]);
                }
            }
            // start in the first room, the gate on the room cell farthest from it
            T up = PickIn(map, random, rooms[0]);
            up.Terrain = TerrainType.UpStairway;
            int[] distances = map.WalkDistances(up);
            T down = up;
            foreach (T cell in roomCells)
            {
                if (distances[cell.Row * width + cell.Column] > distances[down.Row * width + down.Column])
                {
                    down = cell;
                }
            }
            down.Terrain = TerrainType.DownStairway;
            // the rest of the room cells (not next to the start) in random order
            List<T> free = roomCells.FindAll(c => c.Terrain == TerrainType.Room && Math.Abs(c.Row - up.Row) + Math.Abs(c.Column - up.Column) > 1);
            for (int i = free.Count - 1; i > 0; i--)
            {
                int k = random.Next(i + 1);
                T swap = free[i];
                free[i] = free[k];
                free[k] = swap;
            }
            int area = free.Count;
            int next = 0;
            int open = Count(map.WalkDistances(up));
            for (int placed = 0; placed < area / 25 && next < free.Count; next++)
            {
                // an obstacle only where every other open cell stays reachable from the start
                free[next].Terrain = TerrainType.Obstacle;
                if (Count(map.WalkDistances(up)) == open - 1)
                {
                    open--;
                    placed++;
                }
                else
                {
                    free[next].Terrain = TerrainType.Room;
                }
            }
            next = Fill(free, next, Math.Max(1, area / 40), TerrainType.Item);
            next = Fill(free, next, Math.Max(1, area / 40), TerrainType.Trap);
            Fill(free, next, Math.Max(1, area / 12), TerrainType.Monster);
            return map;
        }

        // The boss arena: the hero at row 5 column 2, the boss's 3x3 at rows 4-6, columns 12-14 (the only way
        // to the right part, which holds a chest and the gate).
        public Map<T> NowEx()
        {
            Map<T> map = new Map<T>(width, height);
            for (int r = 1; r < height - 1; r++)
            {
                for (int c = 1; c < width - 1; c++)
                {
                    if (c < 12 || c > 14 || (r >= 4 && r <= 6))
                    {
                        map.GetCell(r, c).Terrain = TerrainType.Room;
                    }
                }
            }
            map.GetCell(2, width - 4).Terrain = TerrainType.Item;
            map.GetCell(5, width - 2).Terrain = TerrainType.DownStairway;
            return map;
        }

        static int Distance(int[] a, int[] b)
        {
            return Math.Abs(2 * a[0] + a[2] - 2 * b[0] - b[2]) + Math.Abs(2 * a[1] + a[3] - 2 * b[1] - b[3]);
        }

        static T PickIn(Map<T> map, Random random, int[] room)
        {
            return map.GetCell(random.Next(room[0], room[0] + room[2]), random.Next(room[1], room[1] + room[3]));
        }

        // A corridor from a cell of one room to a cell of the other, in straight runs with bends.
        void Dig(Map<T> map, Random random, int[] from, int[] to)
        {
            T start = PickIn(map, random, from);
            T end = PickIn(map, random, to);
            int r = start.Row;
            int c = start.Column;
            bool alongRow = random.Next(2) == 0;
            while (r != end.Row || c != end.Column)
            {
                if (r == end.Row)
                {
                    alongRow = true;
                }
                else if (c == end.Column)
                {
                    alongRow = false;
                }
                int left = alongRow ? Math.Abs(end.Column - c) : Math.Abs(end.Row - r);
                int run = random.NextDouble() < randomness ? random.Next(1, left + 1) : left;
                for (int i = 0; i < run; i++)
                {
                    if (alongRow)
                    {
                        c += Math.Sign(end.Column - c);
                    }
                    else
                    {
                        r += Math.Sign(end.Row - r);
                    }
                    T cell = map.GetCell(r, c);
                    if (cell.Terrain == TerrainType.None)
                    {
                        cell.Terrain = TerrainType.Room;
                    }
                }
                alongRow = !alongRow;
            }
        }

        static int Count(int[] distances)
        {
            return Array.FindAll(distances, d => d >= 0).Length;
        }

        static int Fill(List<T> free, int next, int count, TerrainType terrain)
        {
            for (int i = 0; i < count && next < free.Count; i++, next++)
            {
                free[next].Terrain = terrain;
            }
            return next;
        }
    }
}
