using UnityEngine;
using System.Collections.Generic;
using Dravavex;

namespace Dravavex.Grids 
{
    [System.Serializable]
    public class AbstractGrid<T> : MonoBehaviour,ISerializationCallbackReceiver where T : AbstractCell
    {
        //Should be named CellPointPair
        [System.Serializable]
        public class PointCellPair : GridDictionaryReplacement<Point2D, T>
        {
            public PointCellPair(Point2D key, T value) : base(key, value) { }
        }

        public static GameObject[] AllGameObjects;

        public List<Point2D> keys = new List<Point2D>();
        public List<T> values = new List<T>();

        [SerializeField]
        public List<PointCellPair> BoxDict2 = new List<PointCellPair>();
        int PrevDist;
        public int VisibleDistance = 1;
        
        /* Grid Stuffs */
        public int GridRows = 5;
        public int GridColumns = 5;

        /* Size Stuffs */
        public float CellWidth = 100f;
        public float CellHeight = 100f;
        public float CellDepth = 100f;

        /// <summary>
        /// The cell the player is currently closest to.
        /// </summary>
        public Point2D ActiveCell = Point2D.zero;
        /// <summary>
        /// The cell the player has been closest to in the previous update.
        /// ... well the one the active cell was before it was changed. Get it? :D
        /// </summary>
        Point2D PreviousCell = null;
        List<Point2D> storedKeys = new List<Point2D>();

        /// <summary>
        /// Unity cannot serialize the generic pair list straight away, so it is copied into plain
        /// key and value lists before saving.
        /// </summary>
        public void OnBeforeSerialize()
        {
            keys.Clear();
            values.Clear();
            foreach (var v in BoxDict2)
            {
                keys.Add(v.Key);
                values.Add(v.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            BoxDict2.Clear();
            // Only pairs with both halves are rebuilt; extra keys or values are dropped.
            for (int i = 0; i != Mathf.Min(keys.Count, values.Count); i++)
            {
                BoxDict2.Add(new PointCellPair(keys[i], values[i]));
            }
        }
        public GameObject player
        {
            get
            {
                return GMRewrite.currentCharacter.gameObject;
            }
        }

        
        /// <summary>
        /// Initialize the grid with stuffs.
        /// </summary>
        /// <param name="size"> The size to make all the cells.(Square)</param>
        /// <param name="rows">How many rows in the grid</param>
        /// <param name="columns">How many columns in the grid</param>
        public void Initialize(float size, int rows, int columns)
        {
            Initialize(size, size, size, rows, columns);
        }
        /// <summary>
        /// Initialize the grid with stuffs.
        /// </summary>
        /// <param name="width">Cell's width</param>
        /// <param name="height">Cell's Height</param>
        /// <param name="depth">Cell's Depth</param>
        /// <param name="rows">How many rows in the grid</param>
        /// <param name="columns">How many columns in the grid</param>
        public void Initialize(float width, float height, float depth, int rows, int columns)
        {
            CellWidth = width;
            CellHeight = height;
            CellDepth = depth;

            GridRows = rows;
            GridColumns = columns;

            GenerateCells();
        }
        
        /// <summary>
        /// Responsible for updating the Grid
        /// </summary>
        void Update()
        {
            UpdateGrid();
        }
        public virtual void UpdateGrid()
        {
            // The cells are refreshed for the cell found on the previous frame, before the new
            // position is read, so visibility trails the player by one frame. The first frame
            // reads the position first, so the start cell is entered at once.
            if (PreviousCell == null) ActiveCell = (Point2D)FindPlayerPosition();
            if (PreviousCell == null || !ActiveCell.Equals(PreviousCell))
            {
                UpdateCells();
                PreviousCell = ActiveCell;
            }
            ActiveCell = (Point2D)FindPlayerPosition();
        }
        /// <summary>
        /// Goes though all the generated cells
        /// </summary>
        public virtual void UpdateCells()
        {
            List<Point2D> NewActiveKeys = new List<Point2D>();

            OnPreUpdate();

            NewActiveKeys = FindActiveKeys();

            foreach (var v in BoxDict2)
            {
                // Point2D has no value-based ==, so lookups go through Equals on the coordinates.
                var OldKey = storedKeys.Find(x => x.Equals(v.Key));
                var NewKey = NewActiveKeys.Find(x => x.Equals(v.Key));

                //Old equals new, dont change anything
                if (OldKey != null && NewKey != null)
                {
                    continue;
                }
                else if (OldKey != null && NewKey == null)//Player is no longer in this cell.
                {
                    storedKeys.Remove(v.Key);
                    SetOnCellExited(v.Value);
                }
                else if (OldKey == null && NewKey != null) // New Cell to be on.
                {
                    storedKeys.Add(v.Key);
                    SetOnCellEntered(v.Value);
                }
            }
            OnPostUpdate();
        }

        List<Point2D> FindActiveKeys()
        {
            List<Point2D> result = new List<Point2D>();
            // With VisibleDistance 1 or lower only the active cell is returned.
            result.Add(ActiveCell);

            int x = ActiveCell.x;
            int y = ActiveCell.y;
            Point2D newKey = new Point2D(x, y);

            // Ring j is the cells at Manhattan distance j; with VisibleDistance 3 rings 1 and 2
            // are added. Both ring ends are added twice, so the list can hold duplicates.
            for (int j = 1; j < VisibleDistance; j++)
            {
                for (int i = 0; i < j + 1; i++)
                {
                    int newX = x - j + i;
                    int newY = y - i;

                    newKey = new Point2D(newX, newY);
                    result.Add(newKey);

                    //other side
                    int newX1 = x + j - i;
                    int newY1 = y + i;
                    newKey = new Point2D(newX1, newY1);
                    result.Add(newKey);
                }
                for (int k = 1; k < j; k++)
                {
                    //other 2 sides
                    int newX = x - k;
                    int newY = y + j - k;
                    newKey = new Point2D(newX, newY);
                    result.Add(newKey);

                    int newX1 = x + j - k;
                    int newY1 = y - k;
                    newKey = new Point2D(newX1, newY1);
                    result.Add(newKey);
                }
            }

            return result;
        }

        public virtual void OnPreUpdate()
        {
        }
        public virtual void FindKeys()
        {
        }
        public virtual void OnPostUpdate()
        {
            //do Nothing
        }

        public virtual void SetOnCellEntered(T cell)
        {
            cell.OnCellEnter();
        }

        public virtual void SetOnCellExited(T cell)
        {
            cell.OnCellExit();
        }


        /// <summary>
        /// Generates the GameObject that stores the cell.;
        /// Adds the cell to the grid.
        /// </summary>
        public virtual void GenerateCells()
        {
            DeleteCells();
            // DeleteCells nulls BoxDict2, so it must be rebuilt before adding.
            BoxDict2 = new List<PointCellPair>();
            for (int row = 0; row < GridRows; row++)
            {
                for (int col = 0; col < GridColumns; col++)
                {
                    //Make the cell an empty game object;
                    GameObject Cell = new GameObject(string.Format("Cell [{0},{1}]", row, col));
                    //Sets it up under the GF's parent transform.

                    Cell.transform.SetParent(transform);

                    //Add the cell component.
                    T StoredCell = Cell.AddComponent<T>();
                    //Set the Cells Position in the grid
                    Vector3 CellPos = new Vector3(row * CellWidth, 0, col * CellDepth);
                    //Generate the colliders for the cell.
                    Vector3 ColliderSized = new Vector3(CellWidth, CellHeight, CellDepth);
                    // The cell keeps its place at the world origin when parented, so the center,
                    // the grid position plus the cell's offset, is its place in the world.
                    StoredCell.Initialize(ColliderSized, transform.position + CellPos);

                    Vector2 boxkey = new Vector2(row, col);

                    // The Vector2 is turned into a Point2D by the implicit cast, truncating to
                    // ints.
                    BoxDict2.Add(new PointCellPair(boxkey, StoredCell));
                }
            }
        }
        /// <summary>
        /// Destroys the GameObjects the cells are stored in.
        /// Runs only if there are children.
        /// </summary>
        public virtual void DeleteCells()
        {

            if (transform.childCount > 0)
            {
                List<GameObject> Bookkeeping = new List<GameObject>();
                foreach (Transform t in transform)
                {
                    Bookkeeping.Add(t.gameObject);
                }
                // Children are gathered first since destroying while looping over the transform
                // would break the loop; DestroyImmediate also works in the editor.
                Bookkeeping.ForEach(x => GameObject.DestroyImmediate(x));
            }
            BoxDict2 = null;
        }

        public virtual Vector2 FindPlayerPosition()
        {
            Vector3 tPos = player.transform.position - transform.position;
            Vector2 playerPlanarCoords = new Vector2(tPos.x, tPos.z);

            // GridRows appears on both sides and cancels, so this is round(x/CellWidth) and
            // round(z/CellDepth); with width 100, x 149 gives cell 1 and x 151 gives cell 2.
            float WorldGridSize = CellWidth * GridRows;

            float posX = playerPlanarCoords.x * GridRows;
            float posY = playerPlanarCoords.y * GridRows;


            float fX = Mathf.Round(posX / WorldGridSize);
            float fY = Mathf.Round(posY / (CellDepth * GridRows));



            return new Vector2(fX, fY);
        }

        
        
    }
}
