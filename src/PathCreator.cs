/*
 * Turns a grid maze into random routes made of cell coordinates. The constructor sorts cells into
 * three kinds of pieces. Cells with at most one wall become hubs. Chains of the other cells,
 * reached from a hub, become branches. Each open side of a hub becomes a connection. CreatePaths
 * then walks these connections in random order, joining hubs and branch cells into Path point
 * lists. Node.visited is shared scratch state: it is reset first, then set by hub detection and by
 * branch flooding. Walls are read as a bitmask with north, east, south and west in the low four
 * bits, where a clear bit means that side is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;


public class PathCreator
{

    /// <summary>
    /// Finished routes, filled by CreatePaths; each holds an ordered list of cell coordinates.
    /// </summary>
    List<Path> paths;
    /// <summary>
    /// Cells with three or four open sides; every path starts at one of these and changes direction
    /// only at one of these.
    /// </summary>
    List<PathHub> hubs;
    /// <summary>
    /// Corridors of non-hub cells, each flooded outward from one hub and stored in walk order.
    /// </summary>
    List<PathBranch> branches;
    /// <summary>
    /// One entry per open side of a hub, unique by midpoint; shuffled and then consumed by
    /// CreatePaths.
    /// </summary>
    List<PathConnection> connections;
    
    /// <summary>
    /// Builds hubs, then branches, then connections, then paths. The order matters: branch flooding
    /// relies on hubs already being marked visited, so that it stops at them.
    /// </summary>
    public PathCreator(Node[,] maze, int num)
    {
      paths = new List<Path>();
      hubs = new List<PathHub>();
      branches = new List<PathBranch>();
      connections = new List<PathConnection>();
      
      // Flags left over from any earlier use would stop branch flooding early, so all of them are
      // cleared first.
      foreach (var n in maze)
      {
        n.visited = false;
      }

      foreach (var n in maze)
      {
        // The values 0, 1, 2, 4 and 8 mean no wall or exactly one wall bit, so the cell has three
        // or four openings. Marking these cells visited turns them into barriers for the branch
        // flooding below.
        if (n.walls == 0 ||
            n.walls == 1 ||
            n.walls == 2 ||
            n.walls == 4 ||
            n.walls == 8)
        { 
          hubs.Add(new PathHub(n.pos));
          n.visited = true;
        }
      }

      foreach (var c in hubs)
      {
        // Each direction tests the lowest remaining bit and then halves walls. With walls 4 (south
        // wall only), the N test sees 4, E sees 2, S sees 1 and is skipped, and W sees 0.
        int walls = maze[(int) c.pos.x, (int) c.pos.y].walls;
        Vector2 pos = c.pos;
        //N
        if (walls % 2 == 0 && pos.y < maze.GetLength(0) - 1 && !maze[(int) pos.x, (int) pos.y + 1].visited)
        {
          // The visited check stops a corridor already flooded from another hub, or a neighbouring
          // hub, from becoming a second branch.
          branches.Add(new PathBranch(maze, pos + new Vector2(0, 1)));
        }

        walls /= 2;
        //E
        if (walls % 2 == 0 && pos.x < maze.GetLength(0) - 1 && !maze[(int) pos.x + 1, (int) pos.y].visited)
        {
          branches.Add(new PathBranch(maze, pos + new Vector2(1, 0)));
        }

        walls /= 2;
        //S
        if (walls % 2 == 0 && pos.y > 0 && !maze[(int) pos.x, (int) pos.y - 1].visited)
        {
          branches.Add(new PathBranch(maze, pos + new Vector2(0, -1)));
        }

        walls /= 2;
        //W
        if (walls % 2 == 0 && pos.x > 0 && !maze[(int) pos.x - 1, (int) pos.y].visited)
        {
          branches.Add(new PathBranch(maze, pos + new Vector2(-1, 0)));
        }
      }

      foreach (var c in hubs)
      {
        // Unlike branches, connections are made for every open side, including sides that lead
        // straight to another hub.
        int walls = maze[(int) c.pos.x, (int) c.pos.y].walls;
        Vector2 pos = c.pos;
        //N
        if (walls % 2 == 0 && pos.y < maze.GetLength(0) - 1 &&
            !connections.Contains(new PathConnection(pos, pos + new Vector2(0, 1))))
        {
          // Contains uses PathConnection.Equals, which compares midpoints. So the link between two
          // adjacent hubs is stored once, with con1 set to whichever hub came first in hubs.
          connections.Add(new PathConnection(pos, pos + new Vector2(0, 1)));
        }

        walls /= 2;
        //E
        if (walls % 2 == 0 && pos.x < maze.GetLength(0) - 1 &&
            !connections.Contains(new PathConnection(pos, pos + new Vector2(1, 0))))
        {
          connections.Add(new PathConnection(pos, pos + new Vector2(1, 0)));
        }

        walls /= 2;
        //S
        if (walls % 2 == 0 && pos.y > 0 &&
            !connections.Contains(new PathConnection(pos, pos + new Vector2(0, -1))))
        {
          connections.Add(new PathConnection(pos, pos + new Vector2(0, -1)));
        }

        walls /= 2;
        //W
        if (walls % 2 == 0 && pos.x > 0 &&
            !connections.Contains(new PathConnection(pos, pos + new Vector2(-1, 0))))
        {
          connections.Add(new PathConnection(pos, pos + new Vector2(-1, 0)));
        }
      }

      // Paths are built at once, so a PathCreator is complete as soon as it is constructed.
      CreatePaths();
    }

    /// <summary>
    /// Starts each path at the first unvisited connection and walks two or three steps through hubs
    /// and branches, marking each connection it leaves by. Repeats until no connection is
    /// unvisited.
    /// </summary>
    void CreatePaths()
    {
      foreach (var connection in connections)
      {
        connection.visited = false;
      }

      for (int i = 0; i < connections.Count; i++)
      {
        // Swaps each slot with a randomly chosen slot, so GetFirstUnvisited yields connections in
        // random order and paths start at random hubs.
        int rand = Random.Range(0, connections.Count);
        PathConnection temp = connections[rand];
        connections[rand] = connections[i];
        connections[i] = temp;
      }
      
      
      while (UnvisitedConnectionsExist())
      {
        Path p = new Path();

        // con1 is always the hub the connection was built from, so every path begins at a hub
        // cell.
        PathConnection first = GetFirstUnvisited();
        PathHub last = GetMatchingHub(first.con1);
        p.AddPoint(first.con1);
        // Integer Random.Range excludes its maximum, so stop is 2 or 3.
        int stop = Random.Range(2, 4);
        int n = 0;
        while (n < stop)
        {
          // Each step marks exactly one connection here, which is what lets the outer while loop
          // finish.
          first.visited = true;
          
          // If con2 lies in a branch, the corridor cells are appended and the walk continues from
          // the branch's other connection, whose con1 is the hub at the far end. A dead-end branch
          // touches only the connection it was entered by, so the walk comes back to that hub.
          if (GetMatchingBranch(first.con2) != null)
          {
            var branch = GetMatchingBranch(first.con2);
            p.AddBranch(branch);
            var bc = BranchesConnections(branch);
            Debug.Log("Connections: " + bc.Count);
            // Picks whichever end of the branch's connection list was not just used. The list
            // follows the shuffled order of connections. For a dead end the list has one element,
            // so first stays the same connection.
            if (bc[0].Equals(first))
            {
              first = bc[bc.Count - 1];
            }
            else
            {
              first = bc[0];  
            }
            
            p.AddPoint(first.con1);
            last = GetMatchingHub(first.con1);
          }
          else
          {
            // con2 is itself a hub here, so the path jumps straight to it.
            p.AddPoint(first.con2);
            last = GetMatchingHub(first.con2);
          }


          var neighbours = GetUnvisited(last);
          if (neighbours.Count <= 0)
          {
            // No unvisited connection is left at this hub, so a visited one is taken and n is set
            // so that this is the last step. The connection picked below is then dropped when the
            // loop exits.
            neighbours = GetVisited(last);
            n = stop;
          }

          first = neighbours[Random.Range(0,neighbours.Count)];

          n++;
        }
        paths.Add(p);
      }
    }


    /// <summary>
    /// Returns each path's own node list, not a copy, so changes made by the caller show up inside
    /// this PathCreator.
    /// </summary>
    public List<List<Vector2>> GetPaths()
    {
      List<List<Vector2>> ret = new List<List<Vector2>>();
      foreach (var p in paths)
      {
        ret.Add(p.nodes);
      }

      return ret;
    }

    /// <summary>
    /// Connections leaving hub h that have already been walked; used only when GetUnvisited finds
    /// none.
    /// </summary>
    List<PathConnection> GetVisited(PathHub h)
    {
      List<PathConnection> conns = new List<PathConnection>();
      foreach (var c in connections)
      {
        if (c.con1.Equals(h.pos) && c.visited)
        {
          conns.Add(c);
        }
      }

      return conns;
    }

    /// <summary>
    /// Matches on con1 only, so a hub-to-hub link stored from the other hub's side is not returned
    /// for h.
    /// </summary>
    List<PathConnection> GetUnvisited(PathHub h)
    {
      List<PathConnection> conns = new List<PathConnection>();
      foreach (var c in connections)
      {
        if (c.con1.Equals(h.pos) && !c.visited)
        {
          conns.Add(c);
        }
      }

      return conns;
    }

    /// <summary>
    /// Hubs are never branch cells, so only con2 can match. A corridor between two hubs gives two
    /// connections; a dead end gives one.
    /// </summary>
    List<PathConnection> BranchesConnections(PathBranch b)
    {
      List<PathConnection> conns = new List<PathConnection>();
      foreach (var conn in connections)
      {
        if (b.pos.Contains(conn.con1) || b.pos.Contains(conn.con2))
        {
          conns.Add(conn);
        }
      }

      return conns;
    }

    PathConnection GetConnectionBetween(Vector2 pos, Vector2 pos2)
    {
      foreach (var p in connections)
      {
        if (p.pos.Equals((pos + pos2) / 2))
        {
          return p;
        }
      }

      return null;
    }

    /// <summary>
    /// Linear search; returns null when pos is not a hub.
    /// </summary>
    PathHub GetMatchingHub(Vector2 pos)
    {
      foreach (var hub in hubs)
      {
        if (hub.pos.Equals(pos))
        {
          return hub;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns null for hub cells, which is how CreatePaths tells hubs apart from corridor cells.
    /// </summary>
    PathBranch GetMatchingBranch(Vector2 pos)
    {
      foreach (var b in branches)
      {
        if (b.Contains(pos))
        {
          return b;
        }
      }

      return null;
    }

    bool UnvisitedConnectionsExist()
    {
      foreach (var connection in connections)
      {
        if (!connection.visited)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Returns connections in shuffled order; CreatePaths calls it only after
    /// UnvisitedConnectionsExist has returned true.
    /// </summary>
    PathConnection GetFirstUnvisited()
    {
      foreach (var connection in connections)
      {
        if (!connection.visited)
        {
          return connection;
        }
      }
      return null;
    }

    /// <summary>
    /// Each path gets its own offset between 0 and 1, so overlapping paths stay apart. For example,
    /// 3 paths use 0.25, 0.5 and 0.75.
    /// </summary>
    public void DebugDraw(Node[,] maze)
    {
      for (int i = 0; i < paths.Count; i++)
      {
        paths[i].DebugDraw((i+1f) / (paths.Count+1f));
      }
    }

    class Path
    {
      public List<Vector2> nodes;

      public Path()
      {
        nodes = new List<Vector2>();
      }

      public void DebugDraw(float offset)
      {
        for (int i = 0; i < nodes.Count-1; i++)
        {
          // Cells are drawn 3 world units apart, and the offset shifts each path diagonally right
          // and down.
          Debug.DrawLine(nodes[i] * 3 + new Vector2(offset, -offset), nodes[i + 1] * 3+new Vector2(offset, -offset), Color.green);
        }
      }

      public void AddPoint(Vector2 p)
      {
        nodes.Add(p);
      }

      /// <summary>
      /// Needs nodes to be non-empty. The branch is appended in stored order if its first cell
      /// touches the last point, and reversed otherwise. For example, with last point (2,2) and
      /// cells (2,3), (2,4), (3,4), the cell (2,3) is adjacent, so the cells go in stored order.
      /// </summary>
      public void AddBranch(PathBranch b)
      {
        if (b.pos[0].Equals(nodes[nodes.Count - 1] + new Vector2(1, 0)) ||
            b.pos[0].Equals(nodes[nodes.Count - 1] + new Vector2(-1, 0)) ||
            b.pos[0].Equals(nodes[nodes.Count - 1] + new Vector2(0, 1)) ||
            b.pos[0].Equals(nodes[nodes.Count - 1] + new Vector2(0, -1)))
        {
          for (int i = 0; i < b.pos.Count; i++)
          {
            nodes.Add(b.pos[i]);
          }
        }
        else
        {
          for (int i = b.pos.Count-1; i >= 0; i--)
          {
            nodes.Add(b.pos[i]);
          }
        }
      }
    }

    class PathHub
    {

      public Vector2 pos;
      public List<PathConnection> connect;

      public PathHub(Vector2 pos)
      {
        this.pos = pos;
      }
    }

    class PathConnection
    {

      public Vector2 pos;
      /// <summary>
      /// Midpoint of the two cells, and the only field Equals looks at.
      /// </summary>
      Vector2 current;
      public bool visited;
      /// <summary>
      /// True when the two cells differ in y, so the link runs north to south.
      /// </summary>
      public bool vertical;

      /// <summary>
      /// con1 is the hub that created the connection; con2 is the neighbouring cell, either a hub
      /// or a branch cell.
      /// </summary>
      public Vector2 con1;
      public Vector2 con2;

      public PathConnection(Vector2 current, Vector2 vector2)
      {
        // For example, (2,2) and (2,3) give (2, 2.5). Horizontal links give a half x instead, so
        // two different edges never share a midpoint, and the direction of travel does not matter.
        this.current = (current + vector2) / 2;
        vertical = (current - vector2).y != 0;
        con1 = current;
        con2 = vector2;
      }

      public override bool Equals(object obj)
      {
        if (obj == null || GetType() != obj.GetType())
        {
          return false;
        }
        
        return current.Equals(((PathConnection) obj).current) ;
      }

      public override int GetHashCode()
      {
        var hashCode = 1785888446;
        hashCode = hashCode * -1521134295 + EqualityComparer<Vector2>.Default.GetHashCode(pos);
        hashCode = hashCode * -1521134295 + EqualityComparer<Vector2>.Default.GetHashCode(current);
        hashCode = hashCode * -1521134295 + vertical.GetHashCode();
        return hashCode;
      }

      internal void DebugDraw()
      {
        if (vertical)
        {
          Debug.DrawLine(current * 3 + new Vector2(.5f, 0), current * 3 + new Vector2(.5f, -1), Color.blue);
        }
        else
        {
          Debug.DrawLine(current*3 + new Vector2(1,-.5f), current*3 + new Vector2(0,-.5f), Color.blue);
        }
      }
    }

    class PathBranch
    {
      public List<Vector2> pos;
      
      public PathBranch(Node[,] maze, Vector2 pos1)
      {
        pos = new List<Vector2>();
        addNode(maze, pos1);
      }
    
      /// <summary>
      /// Depth-first flood: adds the cell, marks it visited, then recurses N, E, S, W into open,
      /// unvisited neighbours. Hubs are already visited, so the flood halts at them. Non-hub cells
      /// have at most two openings, so the result is a chain ordered from the starting cell
      /// outward, and recursion depth equals corridor length.
      /// </summary>
      void addNode(Node[,] maze, Vector2 current)
      {
        pos.Add(current);
        maze[(int) current.x, (int) current.y].visited = true;
        int walls = maze[(int) current.x, (int) current.y].walls;
        if (walls % 2 == 0 && current.y < maze.GetLength(0) - 1 &&
            !maze[(int) current.x, (int) current.y + 1].visited)
        {
          addNode(maze, current + new Vector2(0, 1));
        }
        walls /= 2;
        if (walls % 2 == 0 && current.x < maze.GetLength(0) - 1 &&
            !maze[(int) current.x + 1 , (int) current.y].visited)
        {
          addNode(maze, current + new Vector2(1, 0));
        }
        walls /= 2;
        if (walls % 2 == 0 && current.y > 0 &&
            !maze[(int) current.x , (int) current.y - 1 ].visited)
        {
          addNode(maze, current + new Vector2(0, -1));
        }
        walls /= 2;
        if (walls % 2 == 0 && current.x > 0 &&
            !maze[(int) current.x - 1 , (int) current.y].visited)
        {
          addNode(maze, current + new Vector2(-1, 0));
        }
      }
      
      /// <summary>
      /// Draws red spokes from each cell centre toward its open sides, reaching into the
      /// neighbouring cell.
      /// </summary>
      public void DrawDebug(Node[,] maze)
      {
        for (int i = 0; i < pos.Count; i++)
        {
          int walls = maze[(int) pos[i].x, (int) pos[i].y].walls;
          Vector2 current = pos[i];

          if (walls % 2 == 0 && current.y < maze.GetLength(0) - 1)
          {
            Debug.DrawLine(pos[i] * 3 + new Vector2(.5f,-.5f), pos[i] * 3 + new Vector2(.5f, 1), Color.red);
          }
          walls /= 2;

          if (walls % 2 == 0 && current.x < maze.GetLength(0) - 1)
          {
            Debug.DrawLine(pos[i] * 3 + new Vector2(.5f,-.5f), pos[i] * 3 + new Vector2(2, -.5f), Color.red);
          }

          walls /= 2;

          if (walls % 2 == 0 && current.y > 0)
          {
            Debug.DrawLine(pos[i] * 3 + new Vector2(.5f,-.5f), pos[i] * 3 + new Vector2(.5f, -2), Color.red);
          }

          walls /= 2;

          if (walls % 2 == 0 && current.x > 0)
          {
            Debug.DrawLine(pos[i] *3 + new Vector2(.5f,-.5f), pos[i] * 3 + new Vector2(-1, -.5f), Color.red);
          }
        }
      }

      /// <summary>
      /// Linear search over the cells, using Vector2 equality.
      /// </summary>
      public bool Contains(Vector2 v)
      {
        return pos.Contains(v);
      }
    }
}
