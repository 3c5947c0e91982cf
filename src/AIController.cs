/*
 * Drives a navmesh enemy that patrols grid points and chases the player once a raycast from it
 * reaches the player within distance[0]. Awake caches the agent and the player, and Start warps
 * the agent to a random patrol point. Each frame Update either chases with looping audio or walks
 * the patrol list in order, wrapping to the start. Grid points are scaled by 56 and shifted by the
 * offset set through SetOffset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

using UnityStandardAssets.Characters.FirstPerson;

public class AIController : MonoBehaviour
{
    public Transform player;
    public float[] distance;
    public List<Vector2> points;
    public float walkError = 1f;

    NavMeshAgent agent;

    public int travelIndex;
    private Vector3 offset = Vector3.zero;

    void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
        player = GameObject.FindGameObjectWithTag("Player").transform;
    }

    // Start is called before the first frame update
    void Start()
    {
        // points must be non-empty, because Start indexes it directly; the chosen index is also
        // the first patrol target.
        travelIndex = UnityEngine.Random.Range(0, points.Count);
        // The whole vector, including the +0.25 and -0.1, is scaled by 56: point (2,3) with a zero
        // offset warps to (126, -5.6, 168).
        agent.Warp(new Vector3(points[travelIndex].x + 0.25f, -0.1f, points[travelIndex].y) * 56 + offset);
    }

    // Update is called once per frame
    void Update()
    {
        if (playerHit() <= distance[0])
        {
            agent.SetDestination(player.position);
            if (!GetComponent<AudioSource>().isPlaying)
            {
                GetComponent<AudioSource>().Play();
            }
        }
        else
        {
            // After the last point is reached, travelIndex equals Count, and this wraps it to 0 on
            // the next frame.
            if (travelIndex >= points.Count)
            {
                travelIndex = 0;
            }
            agent.SetDestination(new Vector3(points[travelIndex].x, 0, points[travelIndex].y) * 56 + offset);
            if (GetComponent<AudioSource>().isPlaying)
            {
                GetComponent<AudioSource>().Stop();
            }
            if ((transform.position - agent.destination).magnitude < walkError)
            {
                travelIndex += 1;
            }
        }
    }

    public float playerHit()
    {
        // The result stays at int.MaxValue when the ray hits nothing or hits a non-Player collider
        // first, so a blocked line of sight never passes the distance[0] check.
        float dist = int.MaxValue;
        Ray ray = new Ray(transform.position, player.position - transform.position);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            if (hit.collider.tag == "Player")
            {
                dist = hit.distance;
            }
        }
        return dist;
    }

    internal void SetOffset(Vector3 offset)
    {
        this.offset = offset;
    }
}
