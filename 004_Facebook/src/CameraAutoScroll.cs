/*
 * Scrolls the camera while draggable objects ask for auto-scroll. Each draggable registers a
 * direction, and once it has stayed registered longer than Delay seconds, every frame averages the
 * directions of all such draggables and passes the result, scaled by Speed and frame time, to the
 * IHandler on the same object. Deregistering forgets the draggable, so registering it again
 * restarts its delay.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof (Camera), typeof (CameraAutoScroll.IHandler))]
public class CameraAutoScroll : MonoBehaviour
{
    private CameraAutoScroll.IHandler handler;
    [SerializeField, Range(0f, 2f)] public float Delay = .25f;
    [SerializeField, Range(.01f, 5f)] public float Speed = 1f;

    private readonly Dictionary<DraggableAutoScroll, AutoScrollData> scrollingDraggers =
        new Dictionary<DraggableAutoScroll, AutoScrollData>();

    public void RegisterScroll(DraggableAutoScroll draggable, Vector2 direction)
    {
        AutoScrollData scrollData;
        // A repeat registration only replaces the direction and keeps the first start time, so
        // steering during a drag doesn't restart the delay.
        if (scrollingDraggers.TryGetValue(draggable, out scrollData))
        {
            scrollData.Direction = direction;
            return;
        }
        scrollingDraggers[draggable] = new AutoScrollData(Time.time, direction);
    }

    public void DeregisterScroll(DraggableAutoScroll draggable)
    {
        scrollingDraggers.Remove(draggable);
    }

    private void Awake()
    {
        // The handler is looked up once here and reused every frame.
        handler = GetComponent<CameraAutoScroll.IHandler>();
    }

    private void Update()
    {
        UpdateScrolling();
    }

    private void UpdateScrolling()
    {
        List<Vector2> scrollDirections = new List<Vector2>();
        foreach (var draggingDragger in scrollingDraggers)
        {
            if (draggingDragger.Value.IsActive(Delay))
                scrollDirections.Add(draggingDragger.Value.Direction);
        }

        if (scrollDirections.Count > 0)
        {
            Vector2 scrollVec = Vector2.zero;
            scrollDirections.ForEach(sd => scrollVec += sd);
            // Averaging keeps two draggers from doubling the speed, e.g. (1,0) and (0,1) give
            // (0.5,0.5).
            scrollVec /= scrollDirections.Count; // Linear combination of multiple scroll dirs
            handler.ApplyScroll(scrollVec*Speed*Time.deltaTime);
        }
    }

    public interface IHandler
    {
        void ApplyScroll(Vector2 dir);
    }

    private class AutoScrollData
    {
        public readonly float StartTime;
        public Vector2 Direction;

        public AutoScrollData(float startTime, Vector2 direction)
        {
            StartTime = startTime;
            Direction = direction;
        }

        public bool IsActive(float delay)
        {
            // With Delay 0.25 and a registration at t=1, this turns true just after t=1.25.
            return Time.time - StartTime > delay;
        }
    }
}
