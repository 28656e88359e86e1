/*
 * Holds the data for one level: grid size, start cell and facing, end cell, description lines,
 * element and square lists, extra map text and a color. Level keeps these values in
 * auto-properties. Unity serialization works on public fields, not properties, so LevelWrapper
 * holds the same data as plain fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bot
{
    [Serializable]
    public class Level
    {
        public string LevelId { get; set; }
        public string LevelName { get; set; }
        public int MapRows { get; set; }
        public int MapCols { get; set; }
        public bool DragRobot { get; set; }
        public int StartRow { get; set; }
        public int StartCol { get; set; }
        public Direction StartDir { get; set; }
        public int EndRow { get; set; }
        public int EndCol { get; set; }
        public List<string> Desc { get; set; }
        public List<string> MapElements { get; set; }
        public List<string> MapSquares { get; set; }
        public string MapExtra { get; set; }
        public Color MapColor { get; set; }
    }
    
    [Serializable]
    public class LevelWrapper
    {
        public string LevelId;
        public string LevelName;
        public int MapRows;
        public int MapCols;
        public bool DragRobot;
        public int StartRow;
        public int StartCol;
        public string StartDir;
        public int EndRow;
        public int EndCol;
        public List<string> Desc;
        public List<string> MapElements;
        public List<string> MapSquares;
        public string MapExtra;
        public Color MapColor;

        /// <summary>
        /// Lists are assigned by reference, so the wrapper and the Level share the same Desc,
        /// MapElements and MapSquares objects, and a change to one shows in both. A null level
        /// throws a NullReferenceException.
        /// </summary>
        public LevelWrapper(Level level)
        {
            LevelId = level.LevelId;
            LevelName = level.LevelName;
            MapRows = level.MapRows;
            MapCols = level.MapCols;
            DragRobot = level.DragRobot;
            StartRow = level.StartRow;
            StartCol = level.StartCol;
            // The enum is stored as text. ToString gives the member name, or the number when the
            // value is not a defined member, so reading it back needs a parse of that text.
            StartDir = level.StartDir.ToString();
            EndRow = level.EndRow;
            EndCol = level.EndCol;
            Desc = level.Desc;
            MapElements = level.MapElements;
            MapSquares = level.MapSquares;
            MapExtra = level.MapExtra;
            MapColor = level.MapColor;
        }
    }
}
