/*
 * Builds the three grids of cells from one prefab on Awake: the player grid at the start position,
 * a one-row bench behind it centred on the grid, and the enemy grid beyond the field gap. Each
 * grid is a flat array indexed by row times column count plus column, with rows advancing along +z
 * and columns along -x. After spawning, the bench array is reversed, and the enemy grid's rows are
 * swapped with their coordinates rewritten to match the new indices. GenerateGrid can be called
 * again, and it destroys the previous cells first.
 */
using Brisatix.BRAREVIO.Utility;
using System.Linq;
using UnityEngine;

namespace Brisatix.BRAREVIO.Gameplay
{
    /// <summary>
    /// This class is responsible for generating Grids, where the characters are placed.
    /// </summary>
    public class GridGenerator : MonoBehaviour
    {
        /// <summary>
        /// The grid prefab.
        /// </summary>
        [Header("Grid Settings")]
        [SerializeField] private GridElement _gridPrefab;
        
        /// <summary>
        /// The number of rows.
        /// </summary>
        [SerializeField,Range(1, 10)] private int _rows = 4;

        /// <summary>
        /// The number of columns.
        /// </summary>
        [SerializeField, Range(1, 10)] private int _columns = 4;
        
        /// <summary>
        /// The size of each grid element.
        /// </summary>
        [SerializeField, Range(0.1f, 10)] private float _gridElementSize = 2;

        /// <summary>
        /// The gap size between grid elements.
        /// </summary>
        [SerializeField, Range(0, 5)] private float _gapSize = 0.25f;

        /// <summary>
        /// The gap size between fields, e.g. the distance between enemy and player grid.
        /// </summary>
        [SerializeField, Range(0, 5)] private float _fieldGap = 0.75f;

        /// <summary>
        /// The starting position of the grid.
        /// </summary>
        [SerializeField] private Vector3 _startPosition = Vector3.zero;

        /// <summary>
        /// The size of the player bench.
        /// </summary>
        [SerializeField, Range(1, 10)] private int _benchSize = 6;

        /// <summary>
        /// Gets the bench grid elements.
        /// </summary>
        public GridElement[] PlayerBench { get; private set; }

        /// <summary>
        /// Gets the player grid elements.
        /// </summary>
        public GridElement[] PlayerGrid { get; private set; }

        /// <summary>
        /// Gets the enemy grid elements.
        /// </summary>
        public GridElement[] EnemyGrid { get; private set; }
        public int Rows => _rows;
        public int Columns => _columns;
        public int BenchSize => _benchSize;

        private void Awake()
        {
            // The grid arrays are null until this runs.
            GenerateGrid();
        }

        public void GenerateGrid()
        {
            // Destroy takes effect at the end of the frame, so the old cells exist alongside the
            // new ones until then.
            DeleteCurrentGrid();
            SpawnGrid();
        }

        public void DeleteCurrentGrid()
        {
            // Each array is checked for null, so the first call, before any grid exists, does
            // nothing.
            if (PlayerBench != null)
            {
                foreach (GridElement element in PlayerBench)
                {
                    if (element != null)
                    {
                        Destroy(element.gameObject);
                    }
                }
            }

            if (PlayerGrid != null)
            {
                foreach (GridElement element in PlayerGrid)
                {
                    if (element != null)
                    {
                        Destroy(element.gameObject);
                    }
                }
            }

            if (EnemyGrid != null)
            {
                foreach (GridElement element in EnemyGrid)
                {
                    if (element != null)
                    {
                        Destroy(element.gameObject);
                    }
                }
            }
        }
        public void DeleteCurrentGridEditMode()
        {
            // Destroy is deferred, which edit mode never reaches, so each cell is removed at once.
            foreach (GridElement[] grid in new[] { PlayerBench, PlayerGrid, EnemyGrid })
            {
                if (grid == null)
                {
                    continue;
                }

                foreach (GridElement element in grid)
                {
                    if (element != null)
                    {
                        DestroyImmediate(element.gameObject);
                    }
                }
            }
        }
        
        public GridElement[] GetGridForOwner(GridOwnerType owner)
        {
            // Any other owner value returns null.
            return owner switch
            {
                GridOwnerType.Player => PlayerGrid,
                GridOwnerType.Enemy => EnemyGrid,
                GridOwnerType.Bench => PlayerBench,
                _ => null,
            };
        }
        private void SpawnGrid()
        {
            SpawnPlayerBench();
            SpawnPlayerGrid();
            SpawnEnemyGrid();
        }

        private void SpawnPlayerBench()
        {
            // Example: a bench of 6 with size 2 and gap 0.25 is 13.25 wide and a 4-column grid is
            // 8.75 wide. Because columns extend toward -x, shifting the start by +2.25 on x
            // centres the bench on the grid.
            float benchWitdh = _benchSize * _gridElementSize + ((_benchSize - 1) * _gapSize);
            float gridWidth = _columns * _gridElementSize + ((_columns - 1) * _gapSize);
            // The bench sits one cell size plus the field gap behind the player grid's first row
            // on z.
            Vector3 startPosition = new Vector3(_startPosition.x + ((benchWitdh - gridWidth) / 2), _startPosition.y, _startPosition.z - _fieldGap - _gridElementSize);
            PlayerBench = SpawnGridInRange(startPosition, 1, _benchSize, GridOwnerType.Bench);
            // Index 0 now holds the cell spawned last. Its coordinates are rewritten to match its
            // new index, as for the mirrored enemy grid; the object names keep the spawn ones.
            PlayerBench = PlayerBench.Reverse().ToArray();
            for (int i = 0; i < _benchSize; i++)
            {
                PlayerBench[i].SetGridCoordinatesAndOwner(new Vector2Int(0, i), GridOwnerType.Bench);
            }
        }

        private void SpawnPlayerGrid()
        {
            PlayerGrid = SpawnGridInRange(_startPosition, _rows, _columns, GridOwnerType.Player);
        }

        private void SpawnEnemyGrid()
        {
            float gridHeight = _rows * _gridElementSize + ((_rows - 1) * _gapSize);
            // Starts one full grid height plus the field gap beyond the player grid's first row.
            Vector3 startPosition = new Vector3(_startPosition.x, _startPosition.y, _startPosition.z + gridHeight + _fieldGap);
            EnemyGrid = SpawnGridInRange(startPosition, _rows, _columns, GridOwnerType.Enemy);

            //Initially, the enemy grid must be mirrored - otherwise the first grid element is placed on the farthest left (when looking from the player).
            for (int row = 0; row < _rows / 2; row++)
            {
                for (int column = 0; column < _columns; column++)
                {
                    // Row r swaps with row rows - 1 - r in every column; with an odd row count,
                    // the middle row stays put because the loop stops at rows / 2.
                    int firstIdx = GridCoordinatesUtility.GetFlatIndex(row, column, _columns);
                    int secondIdx = GridCoordinatesUtility.GetFlatIndex(_rows - row -1, column, _columns);

                    (EnemyGrid[firstIdx], EnemyGrid[secondIdx]) = (EnemyGrid[secondIdx], EnemyGrid[firstIdx]);
                    // Coordinates are rewritten so each cell's GamePosition matches its new array
                    // index; with 4 rows, the cell spawned in row 3 now reads row 0. The object
                    // names keep the spawn coordinates.
                    EnemyGrid[firstIdx].SetGridCoordinatesAndOwner(GridCoordinatesUtility.GetGridCoordinates(firstIdx, _columns), GridOwnerType.Enemy);
                    EnemyGrid[secondIdx].SetGridCoordinatesAndOwner(GridCoordinatesUtility.GetGridCoordinates(secondIdx, _columns), GridOwnerType.Enemy);
                }
            }
        }

        private GridElement[] SpawnGridInRange(Vector3 startPosition, int rows, int columns, GridOwnerType owner)
        {
            // The array is filled row by row: with 4 columns, row 1 column 2 lands at index 6.
            GridElement[] grid = new GridElement[rows * columns];
            float zPos = startPosition.z;
            float xPos;

            //Iterate flat and save grid as one-dimensional array. Calculate the index with: Y + (X * columns)
            int idx = 0;
            for (int x = 0; x < rows; x++)
            {
                xPos = startPosition.x;
                for (int y = 0; y < columns; y++)
                {
                    GridElement element = Instantiate(_gridPrefab);
                    element.transform.position = new Vector3(xPos, startPosition.y, zPos);
                    element.name = $"GridElement ({x}, {y})";
                    // Here x is the row and y the column.
                    element.SetGridCoordinatesAndOwner(new Vector2Int(x, y), owner);
                    grid[idx++] = element;
                    // Each column steps toward -x by one cell plus the gap, and each row steps
                    // toward +z.
                    xPos -= _gridElementSize + _gapSize;
                }
                zPos += _gridElementSize + _gapSize;
            }

            return grid;
        }
    }
}
