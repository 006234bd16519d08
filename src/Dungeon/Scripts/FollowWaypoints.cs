/*
 * Moves the object in a closed loop through the positions of its children named "Waypoint 1",
 * "Waypoint 2" and so on. Start records those positions and snaps the object to the first. Update
 * eases the current speed toward speed while active, or toward zero otherwise, and steps toward
 * the current waypoint, advancing when it arrives. The toggle methods only flip active, so
 * stopping decelerates rather than halting at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class FollowWaypoints : MonoBehaviour {
	private int mWaypointIndex = 0;
	private float mSpeed = 0.0f;

	public bool active = true;
	public float speed = 5.0f;
    public float acceleration = 10.0f;
	
	private List<Vector3> mWaypoints = new List<Vector3>();

	// Use this for initialization
	void Start () {
		int idx = 0;
		// Lookup stops at the first missing number, so a gap ends the route. Positions are copied
		// once here, so moving the children later has no effect.
		while(true) {
			idx++;
			GameObject waypoint = gameObject.FindChildByName(string.Format("Waypoint {0}", idx), true);
			if(waypoint == null)
				break;

			mWaypoints.Add(waypoint.transform.position);
		}

		if(mWaypoints.Count > 0) {
			gameObject.transform.position = mWaypoints[0];
			mWaypointIndex = 0;
		}
	}
	
	// Update is called once per frame
	void Update () {
        if (mWaypoints.Count > 0)
        {
            // Speed changes by acceleration units per second. For example, 10 with a 0.02 s frame
            // changes speed by 0.2 per frame.
            float actual_acceleration = Time.deltaTime * acceleration;
            if (active)
            {
                mSpeed = Mathf.MoveTowards(mSpeed, speed, actual_acceleration);
            }
            else
            {
                mSpeed = Mathf.MoveTowards(mSpeed, 0f, actual_acceleration);
            }

            // Exact equality works because Vector3.MoveTowards lands exactly on the target once
            // the step covers the remaining distance. After the last waypoint the index wraps to
            // 0, closing the loop.
            if (gameObject.transform.position == mWaypoints[mWaypointIndex])
            {
                mWaypointIndex++;
                if (mWaypointIndex >= mWaypoints.Count)
                {
                    mWaypointIndex = 0;
                }
            }

            gameObject.transform.position = Vector3.MoveTowards(gameObject.transform.position, mWaypoints[mWaypointIndex], mSpeed * Time.deltaTime);
        }
	}

	public void ToggleActive() {
		active = !active;
	}

	public void StartMovement() {
		active = true;
	}
	
	public void StopMovement() {
		active = false;
	}
}
