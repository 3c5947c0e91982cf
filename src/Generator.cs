/*
 * Picks num grid cells spread apart: it shuffles the candidate cells, then greedily takes one at a
 * time and discards its neighbours.
 */
using System.Collections.Generic;
using UnityEngine;

public class Generator
{
    static public List<Vector2> GetPositions(Node[,] map, int num)
    {
        List<Vector2> positions = new List<Vector2>();
        List<Vector2> freeVectors = new List<Vector2>();

        for (int i = 0; i < map.GetLength(0); i++)
        {
            for (int j = 0; j < map.GetLength(0); j++)
            {
                // Skips every cell in the middle row or middle column. Only the first dimension is
                // read, so the map is treated as square: for size 5, index 2 is excluded, which
                // leaves 16 cells.
                if (i != map.GetLength(0) / 2 && j != map.GetLength(0) / 2)
                    freeVectors.Add(new Vector2(i, j));
            }
        }

        for (int i = 0; i < freeVectors.Count; i++)
        {
            int rIndex = UnityEngine.Random.Range(0, freeVectors.Count);
            Vector2 temp = freeVectors[rIndex];
            freeVectors[rIndex] = freeVectors[i];
            freeVectors[i] = temp;
        }

        for (int i = 0; i < num; i++)
        {
            // If the candidates run out before num picks are made, index 0 has nothing to read.
            positions.Add(freeVectors[0]);
            Vector2 pos = positions[positions.Count - 1];
            freeVectors.RemoveAt(0);

            for (int j = 0; j < freeVectors.Count; j++)
            {
                Vector2 dist = pos - freeVectors[j];
                // Discards cells within 2 on both axes, a 5x5 block around the pick; j-- stops the
                // next cell from being skipped after RemoveAt.
                if (Mathf.Abs(dist.x) <= 2.0f && Mathf.Abs(dist.y) <= 2.0f)
                {
                    freeVectors.RemoveAt(j);
                    j--;
                }
            }
        }

        return positions;
    }
}
