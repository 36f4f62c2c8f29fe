/*
 * Loads a level from a text layout into a grid of tiles. The grid is grouped into square sectors,
 * and box colliders are created for floor, walls, NPCs, triggers and portals, all under this
 * object. Once BuildLevel has run, the other members answer questions from the grid: which tile a
 * position falls on, the floor height by raycast, whether a tile is free, how far a straight line
 * gets and which A* path leads to a goal. Before BuildLevel every tile query treats all tiles as
 * outside the map. A bait with its own life takes damage and is switched off when that life
 * reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's tile map, built from a text layout: floor, walls, sectors, spawn points and the
/// placeholder objects the input and enemy code raycast against. One tile is one world unit.
/// </summary>
public class Dungeon_Control : MonoBehaviour
{
    /// <summary>
    /// Tiles are structs stored in the 2D array, so a change has to be written through
    /// activeTileMap[x, y]; changing a local copy does nothing to the map.
    /// </summary>
    public struct Tile
    {
        public bool floor;
        public bool wall;
        public Enemy_Control enemy;
        public eTileEntity entity;
        public int sector;
    }

    public class Sector
    {
        public GameObject LOGIC;
        public List<Enemy_Control> enemy = new List<Enemy_Control>();
    }

    public struct strMonsterSpawn
    {
        public Vector2Int tile;
        public int index;
    }

    public struct strBait
    {
        public bool active;
        public Vector3 pos;
        public float life;
    }

    // A file name under the Levels folder beside the program.
    public string layoutFile;
    /// <summary>
    /// Sectors are squares of this many tiles along each side.
    /// </summary>
    public int sectorSize = 8;

    public Tile[,] activeTileMap;
    public int width, height;
    public Sector[] activeSectors;
    public Vector2Int playerStart;
    public List<strMonsterSpawn> monsterSpawns = new List<strMonsterSpawn>();
    public strBait bait;

    private const int layerFloor = 8;
    private const int layerWall = 9;
    private const int layerNPC = 13;
    private const int layerTrigger = 15;
    private const int layerPortal = 17;
    /// <summary>
    /// A value far below any floor, returned when the downward ray hits nothing.
    /// </summary>
    private const float noFloorHeight = -100f;
    /// <summary>
    /// The square root of 2, the length of a diagonal step.
    /// </summary>
    private const float diagonalCost = 1.41421356f;

    /// <summary>
    /// The four straight steps come first, then the four diagonals.
    /// </summary>
    private static readonly Vector2Int[] neighbours =
    {
        new Vector2Int(1, 0), new Vector2Int(-1, 0), new Vector2Int(0, 1), new Vector2Int(0, -1),
        new Vector2Int(1, 1), new Vector2Int(1, -1), new Vector2Int(-1, 1), new Vector2Int(-1, -1)
    };

    public void BuildLevel()
    {
        // The path is BaseDirectory/Levels/layoutFile; if that file is missing, ReadAllLines
        // throws FileNotFoundException.
        string[] lines = System.IO.File.ReadAllLines(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Levels", layoutFile));
        // Row 0 is the top line (largest y), the column is x.
        List<string> rows = new List<string>(lines);
        // Blank lines at the end are dropped so they add no rows; blank lines in the middle stay
        // as rows with no floor.
        while (rows.Count > 0 && rows[rows.Count - 1].Trim().Length == 0)
            rows.RemoveAt(rows.Count - 1);

        height = rows.Count;
        width = 0;
        // The width is the longest row; shorter rows are padded with spaces, which are void, at
        // the character read below.
        foreach (string row in rows)
            width = Mathf.Max(width, row.Length);

        activeTileMap = new Tile[width, height];
        monsterSpawns = new List<strMonsterSpawn>();

        // Rounding up gives a last sector for a partial strip: a width of 20 with sectors of 8
        // gives (20 + 7) / 8 = 3 across.
        int sectorsAcross = (width + sectorSize - 1) / sectorSize;
        int sectorsDown = (height + sectorSize - 1) / sectorSize;
        activeSectors = new Sector[sectorsAcross * sectorsDown];
        for (int i = 0; i < activeSectors.Length; i++)
        {
            activeSectors[i] = new Sector();
            activeSectors[i].LOGIC = new GameObject("Sector " + i);
            activeSectors[i].LOGIC.transform.parent = transform;
        }

        for (int y = 0; y < height; y++)
        {
            // With a height of 10, y 0 reads the last line and y 9 reads the first.
            string row = rows[height - 1 - y];
            for (int x = 0; x < width; x++)
            {
                char c = x < row.Length ? row[x] : ' ';
                Vector2Int tile = new Vector2Int(x, y);
                Vector3 pos = Tile2Pos(tile);

                // For example, tile (17, 9) with 3 sectors across falls in sector 17/8 + (9/8)*3 =
                // 2 + 3 = 5.
                activeTileMap[x, y].sector = x / sectorSize + (y / sectorSize) * sectorsAcross;
                activeTileMap[x, y].wall = c == '#';
                // Any character other than '#' or a space is floor, including P, the digits, N, S,
                // B, H and O.
                activeTileMap[x, y].floor = c != '#' && c != ' ';

                if (activeTileMap[x, y].wall)
                    MakeObject("Wall", layerWall, pos, new Vector3(0f, 1f, 0f), new Vector3(1f, 2f, 1f));
                if (activeTileMap[x, y].floor)
                    MakeObject("Floor", layerFloor, pos, new Vector3(0f, -0.1f, 0f), new Vector3(1f, 0.2f, 1f));

                if (c == 'P')
                {
                    // With more than one P, the last one found wins; rows are scanned from the
                    // bottom line up, so that is the P nearest the top of the file, rightmost on
                    // its line.
                    playerStart = tile;
                }
                else if (c >= '0' && c <= '9')
                {
                    strMonsterSpawn spawn = new strMonsterSpawn();
                    spawn.tile = tile;
                    spawn.index = c - '0';
                    monsterSpawns.Add(spawn);
                }
                else if (c == 'N')
                {
                    MakeObject("NPC", layerNPC, pos, new Vector3(0f, 1f, 0f), new Vector3(0.8f, 2f, 0.8f)).AddComponent<NPC>();
                    // Marking the entity makes the tile non-empty, so paths and lines of sight are
                    // blocked by it.
                    activeTileMap[x, y].entity = eTileEntity.npc;
                }
                else if (c == 'S' || c == 'B' || c == 'H')
                {
                    // S makes a shrine, B a breakable and H a hellgate; the object is named after
                    // its trigger type.
                    eTriggerType type = c == 'S' ? eTriggerType.shrine : c == 'B' ? eTriggerType.breakable : eTriggerType.hellgate;
                    GameObject trigger = MakeObject(type.ToString(), layerTrigger, pos, new Vector3(0f, 1f, 0f), new Vector3(0.8f, 2f, 0.8f));
                    trigger.AddComponent<TriggerClass>().type = type;
                    activeTileMap[x, y].entity = eTileEntity.trigger;
                }
                else if (c == 'O')
                {
                    // A portal sets no entity, so its tile still counts as empty.
                    AddPortal(pos, Quaternion.identity);
                }
            }
        }
    }

    private GameObject MakeObject(string objectName, int layer, Vector3 pos, Vector3 center, Vector3 size)
    {
        GameObject go = new GameObject(objectName);
        go.layer = layer;
        // All objects are parented to the dungeon, so they move and are destroyed with it.
        go.transform.parent = transform;
        go.transform.position = pos;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        return go;
    }

    public GameObject AddPortal(Vector3 pos, Quaternion rot)
    {
        GameObject portal = MakeObject("Portal", layerPortal, pos, new Vector3(0f, 1f, 0f), new Vector3(1f, 2f, 1f));
        portal.transform.rotation = rot;
        return portal;
    }

    public static Vector2Int Pos2Tile(Vector3 pos)
    {
        // Each tile covers half a unit either side of its integer position: x 3.4 gives 3 and x
        // 3.6 gives 4.
        return new Vector2Int(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.z));
    }

    public static Vector3 Tile2Pos(Vector2Int tile, bool withHeight = false)
    {
        // The tile's y becomes world z, at height 0 unless withHeight asks for a floor raycast.
        Vector3 pos = new Vector3(tile.x, 0f, tile.y);
        if (withHeight)
            pos.y = GetHeight(pos);
        return pos;
    }

    // The floor height under the point, or -100 where there is no floor (callers test < -50).
    public static float GetHeight(Vector3 pos)
    {
        RaycastHit hit;
        // The ray starts at y 20 and only sees the floor layer, so walls and objects standing on
        // the floor do not change the height.
        if (Physics.Raycast(new Vector3(pos.x, 20f, pos.z), Vector3.down, out hit, 100f, 1 << layerFloor))
            return hit.point.y;
        return noFloorHeight;
    }

    public static float GetHeightCheck(Vector3 pos)
    {
        return GetHeight(pos);
    }

    private bool Inside(Vector2Int tile)
    {
        // A null map counts as outside, so every query made before BuildLevel treats its tiles as
        // blocked.
        return activeTileMap != null && tile.x >= 0 && tile.y >= 0 && tile.x < width && tile.y < height;
    }

    public bool TileIsEmpty(Vector2Int tile)
    {
        if (!Inside(tile))
            return false;
        Tile t = activeTileMap[tile.x, tile.y];
        // A tile is empty only if it is floor with no wall, no enemy and no NPC or trigger; tiles
        // off the map are never empty.
        return t.floor && !t.wall && t.enemy == null && t.entity == eTileEntity.none;
    }

    public bool TileIsNotThisEnemy(Vector2Int tile, Enemy_Control enemy)
    {
        if (!Inside(tile))
            return false;
        Enemy_Control other = activeTileMap[tile.x, tile.y].enemy;
        // True only when some other enemy stands on the tile; an empty tile or the asking enemy's
        // own tile gives false.
        return other != null && other != enemy;
    }

    // Where a rammer may end its charge. The rammer cleared its own tile when the charge began,
    // so any entity still on the tile belongs to someone else: the same test as TileIsEmpty.
    public bool TileIsValidHoverSpawn(Vector2Int tile)
    {
        return TileIsEmpty(tile);
    }

    public Vector2Int checkTileLoS(Vector2Int from, Vector2Int to)
    {
        // Returns 'to' when the whole line is free; otherwise it returns the last tile reached
        // before the line was blocked.
        return WalkLine(from, to, int.MaxValue);
    }

    public Vector2Int checkLinearTileDistance(Vector2Int from, Vector2Int to, int max)
    {
        // The same walk, stopped after max tiles: with max 3 the result is at most 3 steps from
        // 'from'.
        return WalkLine(from, to, max);
    }

    // Bresenham walk from 'from' towards 'to' for at most maxSteps tiles. Returns the last free
    // tile before the first blocked one; 'from' itself is not checked. A diagonal step also needs
    // both side tiles free, so the line cannot slip through a wall corner.
    private Vector2Int WalkLine(Vector2Int from, Vector2Int to, int maxSteps)
    {
        // From (0,0) to (3,1): dx 3 and dy 1 give err 2. The steps go to (1,0), then to (2,1)
        // diagonally, which needs (2,0) and (1,1) free, then to (3,1).
        int dx = Mathf.Abs(to.x - from.x), dy = Mathf.Abs(to.y - from.y);
        int sx = to.x > from.x ? 1 : -1, sy = to.y > from.y ? 1 : -1;
        int err = dx - dy;
        Vector2Int last = from;

        // When from equals to, the loop does not run and 'from' is returned.
        for (int step = 0; step < maxSteps && last != to; step++)
        {
            Vector2Int next = last;
            int e2 = 2 * err;
            if (e2 > -dy)
            {
                err -= dy;
                next.x += sx;
            }
            if (e2 < dx)
            {
                err += dx;
                next.y += sy;
            }

            bool diagonal = next.x != last.x && next.y != last.y;
            // 'to' has to be empty as well, so an enemy standing on it stops the line one tile
            // short.
            if (!TileIsEmpty(next) || (diagonal && (!TileIsEmpty(new Vector2Int(next.x, last.y)) || !TileIsEmpty(new Vector2Int(last.x, next.y)))))
                return last;
            last = next;
        }

        return last;
    }

    // A* over tiles with 8 neighbours and an octile heuristic. Returns the tiles from the first
    // step to the goal, or an empty list. depth bounds the expanded nodes (<= 0: the whole map).
    public List<Vector2Int> MakePath(Vector3 from, Vector3 to, int depth)
    {
        List<Vector2Int> path = new List<Vector2Int>();
        Vector2Int start = Pos2Tile(from);
        Vector2Int goal = Pos2Tile(to);

        // An empty list comes back for the same tile, for a tile off the map and for a goal that
        // is not open floor.
        if (start == goal || !Inside(start) || !Inside(goal) || !activeTileMap[goal.x, goal.y].floor || activeTileMap[goal.x, goal.y].wall)
            return path;

        if (depth <= 0)
            depth = width * height;

        // The arrays are indexed flat as x + y * width, so tile (2, 3) on a map 10 wide is index
        // 32.
        int count = width * height;
        float[] cost = new float[count];
        int[] parent = new int[count];
        bool[] closed = new bool[count];
        for (int i = 0; i < count; i++)
        {
            cost[i] = float.MaxValue;
            parent[i] = -1;
        }

        // A tile can sit in the queue more than once with different priorities; older copies are
        // skipped below once the tile is closed.
        PriorityQueue<int, float> open = new PriorityQueue<int, float>();
        int startIndex = start.x + start.y * width;
        int goalIndex = goal.x + goal.y * width;
        cost[startIndex] = 0f;
        open.Enqueue(startIndex, Octile(start, goal));

        int expanded = 0;
        while (open.Count > 0 && expanded < depth)
        {
            int current = open.Dequeue();
            if (closed[current])
                continue;
            // The goal's parent is already set when it was reached as a neighbour, so the loop can
            // stop here.
            if (current == goalIndex)
                break;
            closed[current] = true;
            // Only closed tiles count towards depth; if the budget runs out after the goal has
            // already been reached as a neighbour, that route is still returned.
            expanded++;

            Vector2Int tile = new Vector2Int(current % width, current / width);
            foreach (Vector2Int dir in neighbours)
            {
                Vector2Int next = tile + dir;
                if (!Walkable(next, goal))
                    continue;

                bool diagonal = dir.x != 0 && dir.y != 0;
                // No cutting a corner: a diagonal step needs both side tiles walkable.
                if (diagonal && (!Walkable(new Vector2Int(next.x, tile.y), goal) || !Walkable(new Vector2Int(tile.x, next.y), goal)))
                    continue;

                int nextIndex = next.x + next.y * width;
                float newCost = cost[current] + (diagonal ? diagonalCost : 1f);
                // A tile is updated only when the new cost is strictly lower, so among equal
                // routes the first one found is kept.
                if (closed[nextIndex] || newCost >= cost[nextIndex])
                    continue;

                cost[nextIndex] = newCost;
                parent[nextIndex] = current;
                open.Enqueue(nextIndex, newCost + Octile(next, goal));
            }
        }

        // No parent means the goal could not be reached within the budget, or not at all.
        if (parent[goalIndex] < 0)
            return path;

        // The walk back stops at the start, so the start tile is not in the list and the goal is
        // its last entry.
        for (int i = goalIndex; i != startIndex; i = parent[i])
            path.Add(new Vector2Int(i % width, i / width));
        path.Reverse();
        return path;
    }

    // The goal may be occupied (an NPC, an enemy, the player) as long as it is floor.
    private bool Walkable(Vector2Int tile, Vector2Int goal)
    {
        // The goal may be occupied (an NPC, an enemy, the player) as long as it is floor without a
        // wall; every other tile has to be empty.
        if (tile == goal)
            return Inside(tile) && activeTileMap[tile.x, tile.y].floor && !activeTileMap[tile.x, tile.y].wall;
        return TileIsEmpty(tile);
    }

    private static float Octile(Vector2Int a, Vector2Int b)
    {
        int dx = Mathf.Abs(a.x - b.x), dy = Mathf.Abs(a.y - b.y);
        // For dx 3 and dy 1 the estimate is 3 + 0.414 = 3.414, the cost of one diagonal step and
        // two straight ones.
        return Mathf.Max(dx, dy) + (diagonalCost - 1f) * Mathf.Min(dx, dy);
    }

    public void damageToBait(float damage)
    {
        // An inactive bait ignores damage.
        if (!bait.active)
            return;

        bait.life -= damage;
        if (bait.life <= 0f)
        {
            // Life is clamped at 0, and the bait is switched off in the same step.
            bait.life = 0f;
            bait.active = false;
        }
    }
}
