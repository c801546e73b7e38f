// Stands in for Karcero's map model (Karcero.Engine.Models): the terrain kinds, the cell and the grid of cells.
using System;
using System.Collections.Generic;

namespace Karcero.Engine.Models
{
    public enum TerrainType
    {
        None,
        Room,
        UpStairway,
        DownStairway,
        Trap,
        Obstacle,
        Item,
        Monster
    }

    [Serializable]
    public class Cell
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public TerrainType Terrain { get; set; }
        public bool Broken { get; set; }
    }

    [Serializable]
    public class Map<T> where T : Cell, new()
    {
        readonly T[] cells;

        public int Width { get; private set; }
        public int Height { get; private set; }

        internal Map(int width, int height)
        {
            Width = width;
            Height = height;
            cells = new T[width * height];
            for (int row = 0; row < height; row++)
            {
                for (int column = 0; column < width; column++)
                {
                    T cell = new T();
                    cell.Row = row;
                    cell.Column = column;
                    cells[row * width + column] = cell;
                }
            }
        }

        public T GetCell(int row, int column)
        {
            if (row < 0 || row >= Height || column < 0 || column >= Width)
            {
                return null;
            }
            return cells[row * Width + column];
        }

        public IEnumerable<T> GetAllCells()
        {
            return cells;
        }

        public IEnumerable<T> GetAllAdjacentCells(T cell, bool includeDiagonals)
        {
            for (int dr = -1; dr <= 1; dr++)
            {
                for (int dc = -1; dc <= 1; dc++)
                {
                    if ((dr == 0 && dc == 0) || (!includeDiagonals && dr != 0 && dc != 0))
                    {
                        continue;
                    }
                    T other = GetCell(cell.Row + dr, cell.Column + dc);
                    if (other != null)
                    {
                        yield return other;
                    }
                }
            }
        }
    }
}
