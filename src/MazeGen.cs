/*
 * Builds a grid maze of tunnel prefabs with doors, generators and sentries, and replaces it with a
 * larger maze when the player reaches its exit. Start and LoadNextLevel run the same pipeline:
 * create the Nodes, let MakeMaze set each wall mask, get sentry routes from PathCreator, scatter
 * doors, open the entrance and exit cells, place one rotated tile per mask, then bake the NavMesh
 * and inform the GameMaster. Update tracks generator progress and the exit airlock. Reaching the
 * airlock unloads the level and builds the next one, shifted by offset so that it starts where the
 * old airlock stands.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;


public class MazeGen : MonoBehaviour
{

    public NavMeshSurface navMesh;
    public GameObject playerReference;

    public GameObject sentry;
    public GameObject generator;
    public GameObject noise;
    
    public GameObject door;
    public GameObject gameController;

    /// <summary>
    /// Grid width and height in cells. It grows by 2 each level, so an odd start stays odd and Size
    /// / 2 is the middle column, e.g. 5 gives column 2.
    /// </summary>
    public int Size = 5;
    public float scale = 1f;

    /// <summary>
    /// As used below: 0–2 for cells with no walls, 3–5 for one wall, 6–8 for two adjacent walls,
    /// 9–12 for two opposite walls, and 13 for the entrance tunnel; 9 also serves as the exit
    /// airlock.
    /// </summary>
    [SerializeField]
    public GameObject[] tunnels;

    public Text indicator;

    private Node[,] nodeGrid;
    private Stack<Node> mazeStack;

    private List<List<Vector2>> paths;

    private List<Vector2> genPos;


    private PathCreator path;

    /// <summary>
    /// These three objects are spared by UnloadLevel, so the airlock and its two doors remain as
    /// the way into the next level.
    /// </summary>
    private GameObject currentExit;
    private GameObject nextEntrance;
    private GameObject exitAirlock;
    /// <summary>
    /// World shift of the current level; zero in the first level, grown by LoadNextLevel and added
    /// to every later position.
    /// </summary>
    private Vector3 offset;

    // Start is called before the first frame update
    void Start()
    {
        offset = new Vector3(0, 0, 0);
        nodeGrid = new Node[Size, Size];
        Instantiate(gameController, transform);
        // The player is placed a little further back (z = -1.3 * scale) than the recorded startpos
        // (z = -1 * scale), both in the middle column in front of row 0.
        GameObject.FindWithTag("Player").transform.position = new Vector3((Size/2)*scale, 0, -1.3f * scale);
        GameObject.FindWithTag("Player").GetComponent<Player>().startpos = new Vector3((Size / 2) * scale, 0, -1 * scale);

        // The entrance tunnel sits one cell before row 0; the airlock sits one cell past the last
        // row, at z = Size * scale, the point inExitAirlock measures against.
        GameObject exitToNext = Instantiate(tunnels[13], transform);
        exitToNext.transform.localRotation = Quaternion.Euler(0, 90, 0);
        exitToNext.transform.position = new Vector3((Size / 2) * scale, 0, -1 * scale);

        exitAirlock = exitToNext = Instantiate(tunnels[9], transform);
        exitToNext.transform.localRotation = Quaternion.Euler(0, 90, 0);
        exitToNext.transform.position = new Vector3((Size / 2) * scale, 0, Size * scale);

        // Entrance door between the tunnel and row 0; unlike the two doors below, it is left
        // unlocked.
        GameObject mazeDoor = Instantiate(door, transform);
        mazeDoor.transform.position = new Vector3((Size / 2) * scale, -2, -0.5f * scale);
        mazeDoor.transform.localRotation = Quaternion.Euler(0, 90, 0);

        // nextEntrance lies half a cell beyond the airlock and currentExit half a cell before it,
        // so both locked doors enclose the airlock; currentExit is tinted dark red.
        nextEntrance = mazeDoor = Instantiate(door, transform);
        mazeDoor.transform.position = new Vector3((Size / 2) * scale, -2, (Size + 0.5f)*scale);
        mazeDoor.transform.localRotation = Quaternion.Euler(0, 90, 0);
        mazeDoor.GetComponent<Door>().locked = true;

        currentExit = mazeDoor = Instantiate(door, transform);
        mazeDoor.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material.color = new Color32(70, 0, 0, 255);
        mazeDoor.transform.position = new Vector3((Size / 2) * scale, -2, (Size-0.5f) * scale);
        mazeDoor.transform.localRotation = Quaternion.Euler(0, 90, 0);
        mazeDoor.GetComponent<Door>().locked = true;


        for (int x = 0; x < Size; x++)
        {
            for (int y = 0; y < Size; y++)
            {
                nodeGrid[x, y] = new Node(new Vector2(x,y));
            }
        }

        MakeMaze();
        path = new PathCreator(nodeGrid, 2);
        paths = path.GetPaths();
        
        // AddDoors runs while the border walls are still whole, so no door candidate lies on the
        // outer edge; only afterwards are the entrance (-y wall of the bottom middle cell) and
        // exit (+y wall of the top middle cell) opened.
        AddDoors();
        nodeGrid[Size / 2, 0].RemoveWall(4);
        nodeGrid[Size / 2, Size - 1].RemoveWall(1);

        foreach (Node n in nodeGrid)
        {
            GameObject cube = null;

            // Picks a tile group by wall mask and rotates it. For example, mask 5 (+y and -y)
            // takes tile 9–12 unrotated, while mask 10 (+x and -x) takes the same group turned
            // 90°. Integer Random.Range excludes its upper bound, so (9, 13) yields 9 to 12. Masks
            // with three or four walls reach the default case, log an error and leave the cell
            // without a tile.
            switch (n.walls)
            {
                case 0:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(0, 3)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    break;
                case 1:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(3, 6)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    break;
                case 2:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(3, 6)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 270, 0);
                    break;
                case 3:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(6, 9)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    break;
                case 4:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(3, 6)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    break;
                case 5:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(9, 13)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    break;
                case 6:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(6, 9)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 270, 0);
                    break;
                case 8:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(3, 6)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 90, 0);
                    break;
                case 9:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(6, 9)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 90, 0);
                    break;
                case 10:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(9, 13)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 90, 0);
                    break;
                case 12:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(6, 9)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    break;
                default:
                    Debug.LogError("Invalid Wall: " + n.walls);
                    break;
            }   

            if (cube != null)
            {
                cube.transform.localPosition = new Vector3(n.pos.x, 0, n.pos.y)*scale;
            }
        }
        genPos = Generator.GetPositions(nodeGrid, Size / 2);

        foreach (Vector2 p in genPos)
        {
            GameObject gen = Instantiate(generator, transform);
            // y comes out as -4.7 whatever the scale, because it is divided by scale before the
            // vector is multiplied. For example, scale 2 and p = (3, 1) give (5.8, -4.7, 2).
            gen.transform.position = new Vector3(p.x-.1f, (-4.7f)/scale, p.y)*scale;
        }
        Instantiate(noise, transform);
        navMesh.BuildNavMesh();

        GameObject.FindGameObjectWithTag("GameMaster").GetComponent<GameMaster>().exitDoor = currentExit;
        GameObject.FindGameObjectWithTag("GameMaster").GetComponent<GameMaster>().FindGen();

        // Each sentry receives one PathCreator list as its points; no SetOffset is needed here
        // since offset is still zero.
        foreach(List<Vector2> l in paths)
        {
            GameObject s = Instantiate(sentry, transform);
            int	v = UnityEngine.Random.Range(0, l.Count);
            s.GetComponent<AIController>().points = l;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Counted afresh each frame over every object tagged EnterPass, e.g. 2 of 3 activated
        // shows "2 / 3".
        GameObject[] Generators = GameObject.FindGameObjectsWithTag("EnterPass");

        int cnt = 0;
        foreach (GameObject g in Generators)
        {
            if (g.GetComponent<ActivateGen>().activated)
            {
                cnt++;
            }
        }

        indicator.text = cnt.ToString() + " / "+ Generators.Length.ToString();

        // The doors are set before UnloadLevel, which spares them, and LoadNextLevel then points
        // the references at the new level's doors.
        if(inExitAirlock())
        {
            GameObject.FindGameObjectWithTag("GameMaster").GetComponent<GameMaster>().exitDoor = null;
            currentExit.GetComponent<Door>().locked = true;
            nextEntrance.GetComponent<Door>().locked = false;
            UnloadLevel();
            LoadNextLevel();
        }
    }

    /// <summary>
    /// Collects the midpoint of every open +y and +x edge, so each open inner passage is listed
    /// once. It then shuffles the list and places a random 1 to 2 * Size - 1 doors, 1 to 9 for Size
    /// 5, on the first entries.
    /// </summary>
    public void AddDoors()
    {
        List<Vector2> doorPositions = new List<Vector2>();

        foreach (Node n in nodeGrid)
        {
            int wall = n.walls;

            // A clear bit 1 means no wall at +y, giving a door at pos + (0, 0.5); halving then
            // brings bit 2 (+x) down to the lowest place.
            if(wall % 2 == 0)
            {
                doorPositions.Add(n.pos + new Vector2(0, 0.5f));
            }
            wall /= 2;
            if (wall % 2 == 0)
            {
                doorPositions.Add(n.pos + new Vector2(0.5f, 0));
            }
        }

        for (int i = 0; i < doorPositions.Count; i++)
        {
            int r = UnityEngine.Random.Range(0, doorPositions.Count);
            Vector2 temp = doorPositions[r];
            doorPositions[r] = doorPositions[i];
            doorPositions[i] = temp;
        }

        int doorCount = UnityEngine.Random.Range(1, Size * 2);
        for (int i = 0; i < doorCount && i < doorPositions.Count; i++)
        {
            GameObject mazeDoor = Instantiate(door, transform);
            mazeDoor.transform.position = new Vector3(doorPositions[i].x*scale, -2, doorPositions[i].y*scale) + offset;
            // An integral x marks a +y edge, e.g. node (2, 3) gives (2, 3.5), and that door is
            // turned 90°; +x edges such as (2.5, 3) keep the prefab's rotation.
            if (doorPositions[i].x == (int)doorPositions[i].x)
            {
                mazeDoor.transform.localRotation = Quaternion.Euler(0, 90, 0);
            }
        }
    }

    /// <summary>
    /// Starts with every wall open and adds random inner walls. A wall is added only if neither
    /// cell would end up with three or more walls, so no cell becomes a dead end.
    /// ConnectUnreachedCells then reconnects any cells that were cut off.
    /// </summary>
    public void MakeMaze()
    {
        List<Wall> existsWall = new List<Wall>();

        // Outer walls go straight onto the cells. Each inner edge is listed once as a candidate
        // from its lower cell: a +x wall (2) unless the cell is in the last column, and a +y wall
        // (1) unless it is in the last row. That gives 2 * Size * (Size - 1) candidates, 40 for
        // Size 5.
        for (int x = 0; x < Size; x++)
        {
            for (int y = 0; y < Size; y++)
            {
                if (x == 0)
                {
                    nodeGrid[x, y].AddWall(new Wall(x,y,8));
                }
                if(x == Size-1)
                {
                    nodeGrid[x, y].AddWall(new Wall(x, y, 2));
                }
                else
                {
                    existsWall.Add(new Wall(x, y, 2));
                }

                if (y == 0)
                {
                    nodeGrid[x, y].AddWall(new Wall(x, y, 4));
                }
                if(y == Size-1)
                {
                    nodeGrid[x, y].AddWall(new Wall(x, y, 1));

                }
                else
                {
                    existsWall.Add(new Wall(x, y, 1));
                }
            }
        }

        for (int i = 0; i < existsWall.Count; i++)
        {
            int r = UnityEngine.Random.Range(0, existsWall.Count);
            Wall temp = existsWall[r];
            existsWall[r] = existsWall[i];
            existsWall[i] = temp;
        }

        while (existsWall.Count > 0)
        {
            Wall r = existsWall[0];
            Vector2 p = r.pos;
            Vector2 indexToChange = p;
            byte nw = 0;
            // Finds the cell across the wall and the matching bit on its side (1 pairs with 4, 2
            // with 8); only types 1 and 2 come from the candidate list.
            switch (r.type)
            {
                case 1:
                    indexToChange += new Vector2(0, 1);
                    nw = 4;
                    break;
                case 2:
                    indexToChange += new Vector2(1, 0);
                    nw = 8;
                    break;
                case 4:
                    indexToChange += new Vector2(0, -1);
                    nw = 1;
                    break;
                case 8:
                    indexToChange += new Vector2(-1, 0);
                    nw = 2;
                    break;
            }

            // The wall goes onto both cells or onto neither, so the two masks agree on every inner
            // edge; it is refused when either side would reach three walls.
            if (!nodeGrid[(int)p.x, (int)p.y].CreatesDeadEnd(r) && !nodeGrid[(int)indexToChange.x, (int)indexToChange.y].CreatesDeadEnd(new Wall((int)indexToChange.x, (int)indexToChange.y, nw)))
            {
                nodeGrid[(int)p.x, (int)p.y].AddWall(r);
                nodeGrid[(int)indexToChange.x, (int)indexToChange.y].AddWall(new Wall((int)indexToChange.x, (int)indexToChange.y, nw));
            }
            existsWall.RemoveAt(0);
        }
        ConnectUnreachedCells();
    }

    /// <summary>
    /// Looks left, right, below and above nodePos within bounds, ignoring walls. NodeType has only
    /// Empty, and a Node's type defaults to it, so every in-bounds orthogonal neighbour is
    /// returned: two to four of them.
    /// </summary>
    public List<Node> GetNeighbors(Vector2 nodePos)
    {
        List<Node> toRet = new List<Node>();
        if(nodePos.x - 1 >= 0)
        if (nodeGrid[(int)nodePos.x - 1, (int)nodePos.y].type == NodeType.Empty)
            toRet.Add(nodeGrid[(int)nodePos.x - 1, (int)nodePos.y]);

        if(nodePos.x + 1 < Size)
        if (nodeGrid[(int)nodePos.x + 1, (int)nodePos.y].type == NodeType.Empty)
            toRet.Add(nodeGrid[(int)nodePos.x + 1, (int)nodePos.y]);
            
        if(nodePos.y - 1 >= 0)
        if (nodeGrid[(int)nodePos.x, (int)nodePos.y - 1].type == NodeType.Empty)
            toRet.Add(nodeGrid[(int)nodePos.x, (int)nodePos.y - 1]);

        if(nodePos.y + 1 < Size)
        if (nodeGrid[(int)nodePos.x, (int)nodePos.y + 1].type == NodeType.Empty)
            toRet.Add(nodeGrid[(int)nodePos.x, (int)nodePos.y + 1]);

        return toRet;
    }

    /// <summary>
    /// True when the player is within 0.4 * scale of the airlock centre, measured in 3D; e.g. Size
    /// 5, scale 1 and zero offset put the centre at (2, 0, 5).
    /// </summary>
    public bool inExitAirlock()
    {
        float r = scale * 0.4f;
        if((GameObject.FindGameObjectWithTag("Player").transform.position - (new Vector3((Size/2)*scale, 0, Size*scale) + offset)).magnitude < r)
        {
            return true;
        }
        return false;
        
    }

    /// <summary>
    /// Destroy takes effect only after the current frame's update, so childCount and the child
    /// indices stay stable while this loop runs.
    /// </summary>
    private void UnloadLevel()
    {
        GameObject.FindGameObjectWithTag("GameMaster").GetComponent<GameMaster>().Reset();
        for(int i = 0; i < transform.childCount; i++)
        {
            GameObject child = transform.GetChild(i).gameObject;
            if(child != currentExit && child != nextEntrance && child != exitAirlock)
            {
                Destroy(child);
            }
        }
    }

    /// <summary>
    /// Repeats Start's steps two cells larger, with offset added everywhere. No entrance tunnel or
    /// entrance door is made: the previous airlock and its nextEntrance door serve as them.
    /// </summary>
    private void LoadNextLevel()
    {
        // This uses the old Size, before it grows. With Size 5 and scale 1, offset gains (-1, 0,
        // 6). The new middle column 7 / 2 = 3 plus -1 lands at x = 2, the old airlock's x, and the
        // new start z of -1 + 6 = 5 is the old airlock's z.
        offset += new Vector3(-scale, 0, (Size + 1) * scale);


        Instantiate(gameController, transform);
        Size += 2;
        nodeGrid = new Node[Size, Size];
        GameObject.FindWithTag("Player").transform.position = new Vector3((Size / 2) * scale, 0, -1f * scale) + offset;
        GameObject.FindWithTag("Player").GetComponent<Player>().startpos = new Vector3((Size / 2) * scale, 0, -1f * scale) + offset;


        GameObject mazeDoor;
        exitAirlock = mazeDoor = Instantiate(tunnels[9], transform);
        mazeDoor.transform.localRotation = Quaternion.Euler(0, 90, 0);
        mazeDoor.transform.position = new Vector3((Size / 2) * scale, 0, Size * scale) + offset;

        nextEntrance = mazeDoor = Instantiate(door, transform);
        mazeDoor.transform.position = new Vector3((Size / 2) * scale, -2, (Size + 0.5f) * scale) + offset;
        mazeDoor.transform.localRotation = Quaternion.Euler(0, 90, 0);
        mazeDoor.GetComponent<Door>().locked = true;

        currentExit = mazeDoor = Instantiate(door, transform);
        mazeDoor.transform.position = new Vector3((Size / 2) * scale, -2, (Size - 0.5f) * scale) + offset;
        mazeDoor.transform.localRotation = Quaternion.Euler(0, 90, 0);
        mazeDoor.GetComponent<Door>().locked = true;


        for (int x = 0; x < Size; x++)
        {
            for (int y = 0; y < Size; y++)
            {
                nodeGrid[x, y] = new Node(new Vector2(x, y));
            }
        }

        MakeMaze();

        path = new PathCreator(nodeGrid, 2);
        paths = path.GetPaths();
        AddDoors();
        nodeGrid[Size / 2, 0].RemoveWall(4);
        nodeGrid[Size / 2, Size - 1].RemoveWall(1);

        foreach (Node n in nodeGrid)
        {
            GameObject cube = null;

            switch (n.walls)
            {
                case 0:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(0, 3)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    break;
                case 1:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(3, 6)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    break;
                case 2:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(3, 6)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 270, 0);
                    break;
                case 3:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(6, 9)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    break;
                case 4:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(3, 6)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    break;
                case 5:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(9, 13)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    break;
                case 6:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(6, 9)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 270, 0);
                    break;
                case 8:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(3, 6)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 90, 0);
                    break;
                case 9:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(6, 9)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 90, 0);
                    break;
                case 10:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(9, 13)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 90, 0);
                    break;
                case 12:
                    cube = Instantiate(tunnels[UnityEngine.Random.Range(6, 9)], transform);
                    cube.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    break;
                default:
                    Debug.LogError("Invalid Wall: " + n.walls);
                    break;
            }

            if (cube != null)
            {
                cube.transform.localPosition = new Vector3(n.pos.x, 0, n.pos.y) * scale + offset;
            }
        }
        genPos = Generator.GetPositions(nodeGrid, Size / 2);

        foreach (Vector2 p in genPos)
        {
            GameObject gen = Instantiate(generator, transform);
            gen.transform.position = new Vector3(p.x - .1f, (-4.7f) / scale, p.y) * scale + offset;
        }
        Instantiate(noise, transform);
        navMesh.BuildNavMesh();

        GameObject.FindGameObjectWithTag("GameMaster").GetComponent<GameMaster>().exitDoor = currentExit;
        GameObject.FindGameObjectWithTag("GameMaster").GetComponent<GameMaster>().FindGen();

        foreach (List<Vector2> l in paths)
        {
            GameObject s = Instantiate(sentry, transform);
            int v = UnityEngine.Random.Range(0, l.Count);
            s.GetComponent<AIController>().points = l;
            // Unlike in Start, offset is no longer zero here, so each sentry is given it.
            s.GetComponent<AIController>().SetOffset(offset);
        }
    }

    /// <summary>
    /// Makes sure every cell can be reached: it floods from [0,0] and, while any cell is not
    /// reached, opens one wall between a reached and an unreached cell.
    /// </summary>
    public void ConnectUnreachedCells()
    {
        setUnvisited();
        SetVisited(nodeGrid[0, 0]);

        // Each pass opens a wall between the reached region and an unreached cell, so the reached
        // set grows and the loop ends; the flood is redone from scratch every time.
        while (hasUnreachedCells())
        {
            OpenWallToUnreachedCell();
            setUnvisited();
            SetVisited(nodeGrid[0, 0]);
        }

    }

    private bool hasUnreachedCells()
    {
        foreach(Node n in nodeGrid)
        {
            if(!n.visited)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Scans cells in x-then-y order and, at the first reached cell with an unreached neighbour,
    /// checks -x, +x, -y, +y in that order. It removes the shared wall from both cells, then
    /// returns. That wall is set on both sides, because the flood would otherwise have crossed it
    /// and inner walls are always added in pairs.
    /// </summary>
    private void OpenWallToUnreachedCell()
    {
        for (int i = 0; i < Size; i++)
        {
            for (int j = 0; j < Size; j++)
            {
                if (nodeGrid[i, j].visited)
                {
                    if (i > 0 && !nodeGrid[i - 1, j].visited)
                    {
                        nodeGrid[i, j].RemoveWall(8);
                        nodeGrid[i - 1, j].RemoveWall(2);
                        return;
                    }
                    else if (i < Size - 1 && !nodeGrid[i + 1, j].visited)
                    {
                        nodeGrid[i, j].RemoveWall(2);
                        nodeGrid[i + 1, j].RemoveWall(8);
                        return;
                    }
                    else if (j > 0 && !nodeGrid[i,j - 1].visited)
                    {
                        nodeGrid[i, j].RemoveWall(4);
                        nodeGrid[i, j - 1].RemoveWall(1);
                        return;
                    }
                    else if (j < Size - 1 && !nodeGrid[i, j + 1].visited)
                    {
                        nodeGrid[i, j].RemoveWall(1);
                        nodeGrid[i, j + 1].RemoveWall(4);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Depth-first flood over open edges, testing bits 1 (+y), 2 (+x), 4 (-y) and 8 (-x) in turn.
    /// It enters only unvisited in-bounds cells, so each cell is entered once, and recursion can go
    /// as deep as the cell count.
    /// </summary>
    private void SetVisited(Node n)
    {
        n.visited = true;
        byte c = n.walls;

        if(c%2 == 0 && n.pos.y < Size-1 && !nodeGrid[(int)n.pos.x, (int)n.pos.y+1].visited)
        {
            SetVisited(nodeGrid[(int)n.pos.x, (int)n.pos.y+1]);
        }

        c /= 2;
        if (c % 2 == 0 && n.pos.x < Size - 1 && !nodeGrid[(int)n.pos.x+1, (int)n.pos.y].visited)
        {
            SetVisited(nodeGrid[(int)n.pos.x+1, (int)n.pos.y]);
        }

        c /= 2;
        if (c % 2 == 0 && n.pos.y > 0 && !nodeGrid[(int)n.pos.x, (int)n.pos.y-1].visited)
        {
            SetVisited(nodeGrid[(int)n.pos.x, (int)n.pos.y-1]);
        }

        c /= 2;
        if (c % 2 == 0 && n.pos.x > 0 && !nodeGrid[(int)n.pos.x-1, (int)n.pos.y].visited)
        {
            SetVisited(nodeGrid[(int)n.pos.x-1, (int)n.pos.y]);
        }
    }

    /// <summary>
    /// SetVisited never clears flags, so this must run before every flood.
    /// </summary>
    private void setUnvisited()
    {
        foreach(Node n in nodeGrid)
        {
            n.visited = false;
        }
    }
}

/// <summary>
/// One maze cell; walls is a 4-bit mask: 1 at +y, 2 at +x, 4 at -y, 8 at -x.
/// </summary>
public class Node
{
    public NodeType type;
    public Vector2 pos;

    public bool visited;

    public byte walls;

    public Node(Vector2 _pos)
    {
        walls = 0;
        pos = _pos;
    }
    /// <summary>
    /// The bit is added arithmetically, so it must not be set already, or it would carry into the
    /// next bit.
    /// </summary>
    public void AddWall(Wall toAdd)
    {
        walls += toAdd.type;
    }

    /// <summary>
    /// Counts the set bits among the low four of walls plus the new wall; e.g. walls 12 (-y, -x)
    /// plus 1 gives 13, which has three bits set, so the result is true.
    /// </summary>
    public bool CreatesDeadEnd(Wall toAdd)
    {
        byte w = (byte)(walls + toAdd.type);

        int count = 0;
        //4 bits
        for(int i = 0; i < 4; i++)
        {
            if (w %2 == 1) count++;
            w /= 2;
        } 
        return count >= 3;
    }

    /// <summary>
    /// Subtracts, so the bit must currently be set.
    /// </summary>
    public void RemoveWall(byte wall)
    {
        walls -= wall;
    }
}

public enum NodeType
{
    Empty
}

public class Wall
{
    public Vector2 pos;
    public byte type;

    public Wall(int x, int y, byte wallType)
    {
        pos = new Vector2(x, y);
        type = wallType;
    }
}
