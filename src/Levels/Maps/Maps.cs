/*
 * Fixed board layouts for five map challenges, each class exposing the same set of members: a row
 * and column count, a grid of element names, a grid of square style names, an obstacle list and a
 * board colour. The grids are lists of rows, each row a list of columns, so MapElements[r][c]
 * names the item at row r and column c, and every grid here matches its class's MapRows by MapCols
 * size.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Levels.Maps
{
    public static class Numbers
    {
        /// <summary>
        /// Numbers uses a 3 by 4 board, and each grid below has 3 rows of 4 entries to match.
        /// </summary>
        public const int MapRows = 3;
        public const int MapCols = 4;
        
		
        /// <summary>
        /// Every cell holds an item name, so this board has no empty cell.
        /// </summary>
        public static readonly List<List<string>> MapElements = new ()
        {
            new (){ "flowers2", "cats", "cars", "spoon" },
            new (){ "candy", "books", "notebooks", "marbles" },
            new (){ "house2", "pencil", "apple", "balloon" },
        };
		
        /// <summary>
        /// All squares share one style name.
        /// </summary>
        public static readonly List<List<string>> MapSquares = new ()
        {
            new () { "MapSquareWhite", "MapSquareWhite", "MapSquareWhite", "MapSquareWhite" },
            new () { "MapSquareWhite", "MapSquareWhite", "MapSquareWhite", "MapSquareWhite" },
            new () { "MapSquareWhite", "MapSquareWhite", "MapSquareWhite", "MapSquareWhite" },
        };
        
        /// <summary>
        /// Empty in every map here, so no board lists any obstacle.
        /// </summary>
        public static readonly List<List<string>> MapObstacles = new ()
        {
        };
        
        /// <summary>
        /// Board colour as RGBA components in the 0 to 1 range, with alpha fully opaque.
        /// </summary>
        public static readonly Color MapColor = new Color(0.95f, 0.3f, 0.3f, 1);
    }
    
    public static class Shapes
    {
        public const int MapRows = 3;
        public const int MapCols = 4;
		
        public static readonly List<List<string>> MapElements = new ()
        {
            new (){ "biscuit", "notebook", "chocolate", "door" },
            new (){ "pie", "cheese", "screen", "wheel"  },
            new (){ "pizza", "lego", "coin", "watermelon" },
        };
		
        public static readonly List<List<string>> MapSquares = new ()
        {
            new () { "MapSquareWhite", "MapSquareWhite", "MapSquareWhite", "MapSquareWhite" },
            new () { "MapSquareWhite", "MapSquareWhite", "MapSquareWhite",  "MapSquareWhite" },
            new () { "MapSquareWhite", "MapSquareWhite", "MapSquareWhite",  "MapSquareWhite" },
        };
        
        public static readonly List<List<string>> MapObstacles = new ()
        {
        };
        
        public static readonly Color MapColor = new Color(0.38f, 0.67f, 0.87f, 1);
    }
    
    public static class Senses
    {
        public const int MapRows = 3;
        public const int MapCols = 4;

        /// <summary>
        /// Null entries leave a cell with no element name; here the tongue sits between two such
        /// cells in the middle row.
        /// </summary>
        public static readonly List<List<string>> MapElements = new ()
        {
            new () { "nose", "fire", "drum", "eye", },
            new () { null, "tongue", null, "flower" },
            new () { "ear", "magnifier", "hand", "icecream" },
        };
        
        /// <summary>
        /// Square styles vary from cell to cell, unlike the single style of Numbers and Shapes.
        /// </summary>
        public static readonly List<List<string>> MapSquares = new ()
        {
            new () { "MapSquareYellow", "MapSquareBlue", "MapSquareBlue", "MapSquareYellow" },
            new () { "MapSquareBlue",  "MapSquareYellow", "MapSquareYellow", "MapSquareBlue" },
            new () { "MapSquareYellow", "MapSquareBlue", "MapSquareYellow", "MapSquareBlue" },
        };
        
        public static readonly List<List<string>> MapObstacles = new ()
        {
        };
        
        public static readonly Color MapColor = new Color(0.95f, 0.57f, 0.17f, 1);
    }
    
    public static class City
    {
        public const int MapRows = 3;
        public const int MapCols = 4;

        /// <summary>
        /// Half of City's twelve cells are null; the other six name a place.
        /// </summary>
        public static readonly List<List<string>> MapElements = new ()
        {
            new () { "hospital", null, "stadium", "park" },
            new () { "supermarket", null, null, null },
            new () { "school", null, "house", null}
        };
        
        /// <summary>
        /// No square style is given for any City cell.
        /// </summary>
        public static readonly List<List<string>> MapSquares = new ()
        {
            new () { null, null, null, null },
            new () { null, null, null, null },
            new () { null, null, null, null }
        };
        
        public static readonly List<List<string>> MapObstacles = new ()
        {
        };
        
        public static readonly Color MapColor = new Color(0.48f, 0.70f, 0.27f, 1);
    }
    
    public static class Zoo
    {
        /// <summary>
        /// Zoo is the only larger board, 4 rows by 5 columns, so code reading these grids must use
        /// MapRows and MapCols rather than a fixed 3 by 4.
        /// </summary>
        public const int MapRows = 4;
        public const int MapCols = 5;

        public static readonly List<List<string>> MapElements = new ()
        {
            new () { "trees1", "hippopotamus", "leaves1", "lions", "leaves2" },
            new () { "trees2", "rabbit", null, "leaves3", "bear" },
            new () { "elephants", null, "tigers", "icecreamcar", "bamboo1" },
            new () { "zoo", "giraffe", null, "bamboo2", "panda" }
        };
        
        /// <summary>
        /// Only the first two squares of the top row have a style name; every other entry is null.
        /// </summary>
        public static readonly List<List<string>> MapSquares = new ()
        {
            new () { "MapSquareGreen2", "MapSquareGreen3", null, null, null},
            new () { null, null, null, null, null },
            new () { null, null, null, null, null },
            new () { null, null, null, null, null }
        };
        
        public static readonly List<List<string>> MapObstacles = new ()
        {
        };
        
        public static readonly Color MapColor = new Color(0.78f, 0.88f, 0.66f, 1);
    }
	
}
