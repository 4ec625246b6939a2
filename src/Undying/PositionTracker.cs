/*
 * Keeps the last 60 positions passed to AddFrame in a sliding window and shows each one as a child
 * GameObject, oldest at index 0. Awake must run before AddFrame, because it creates both arrays
 * and the 60 "Frame i" children.
 */
using UnityEngine;

namespace Undying
{
    public class PositionTracker : MonoBehaviour
    {
        private Vector3[] frames = null;
        private GameObject[] objects = null;
        private const int FrameCount = 60;

        private void Awake()
        {
            frames = new Vector3[FrameCount];
            objects = new GameObject[FrameCount];
            for (int i = 0; i < FrameCount; i++)
            {
                objects[i] = new GameObject($"Frame {i}");
                objects[i].transform.SetParent(transform);
                objects[i].transform.localPosition = Vector3.zero;
                objects[i].transform.localRotation = Quaternion.identity;
            }
        }


        public void AddFrame(Vector3 position)
        {
            // Each call shifts every entry one slot toward index 0, drops the oldest and moves all
            // 60 children; slots not yet filled hold Vector3.zero, so their children sit at the
            // world origin.
            for (int i = 0; i < frames.Length - 1; i++)
            {
                frames[i] = frames[i + 1];
            }
            frames[frames.Length - 1] = position;
            for (int i = 0; i < frames.Length; i++)
            {
                objects[i].transform.position = frames[i];
            }
        }
    }
}
