/*
 * Movement drop bucket; needs a Collider and inherits all behaviour from DraggableBucket.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class DraggableMovementBucket : DraggableBucket {}
