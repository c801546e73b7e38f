// Stand-in for Rotorz Tile System (Rotorz.Tile): a tile system that keeps the brush painted in each cell, brushes and the brush database.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rotorz.Tile
{
    public struct TileIndex
    {
        public int row;
        public int column;

        public TileIndex(int row, int column)
        {
            this.row = row;
            this.column = column;
        }
    }

    public class TileData
    {
        public Brush brush;
    }

    /// <summary>A grid of cells: row 0 at the top, rows going down (-y), columns going right (+x), from the object's origin.</summary>
    public class TileSystem : MonoBehaviour
    {
        readonly Dictionary<long, TileData> tiles = new Dictionary<long, TileData>();

        public Vector3 CellSize = new Vector3(1, 1, 1);

        public TileData GetTile(int row, int column)
        {
            TileData tile;
            tiles.TryGetValue(Key(row, column), out tile);
            return tile;
        }

        public void BulkEditBegin()
        {
        }

        public void BulkEditEnd()
        {
        }

        public void EraseAllTiles()
        {
            tiles.Clear();
        }

        /// <summary>
        /// Empty in this stub, where Rotorz refreshes every painted tile. This stub keeps no tile
        /// objects to refresh.
        /// </summary>
        public void RefreshTiles()
        {
        }

        /// <summary>The cell under a world point (the point taken into the system's local space).</summary>
        public TileIndex ClosestTileIndexFromWorld(Vector3 worldPoint)
        {
            Vector3 local = transform.InverseTransformPoint(worldPoint);
            int column = (int)Math.Floor(local.x / CellSize.x);
            int row = (int)Math.Floor(-local.y / CellSize.y);
            return new TileIndex(row, column);
        }

        internal void SetTile(int row, int column, Brush brush)
        {
            TileData tile = new TileData();
            tile.brush = brush;
            tiles[Key(row, column)] = tile;
        }

        static long Key(int row, int column)
        {
            return ((long)row << 32) | (uint)column;
        }
    }

    public class Brush
    {
        internal Brush(string name)
        {
            this.name = name;
        }

        public string name { get; private set; }

        public TileData PaintTile(TileSystem system, int row, int column)
        {
            system.SetTile(row, column, this);
            return system.GetTile(row, column);
        }
    }

    public class BrushRecord
    {
        internal BrushRecord(Brush brush)
        {
            Brush = brush;
        }

        public Brush Brush { get; private set; }
    }

    /// <summary>The brushes by name. The prefab's brushes are absent, so a name looked up the first time gets a new brush.</summary>
    public class RuntimeBrushDatabase : MonoBehaviour
    {
        readonly Dictionary<string, BrushRecord> records = new Dictionary<string, BrushRecord>();

        public BrushRecord Lookup(string name)
        {
            BrushRecord record;
            if (!records.TryGetValue(name, out record))
            {
                record = new BrushRecord(new Brush(name));
                records.Add(name, record);
            }
            return record;
        }
    }
}
