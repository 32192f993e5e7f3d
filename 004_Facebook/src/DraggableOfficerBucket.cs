/*
 * Officer drop bucket that DraggableOfficerWidget finds by raycast; needs a Collider for those
 * hits.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class DraggableOfficerBucket : DraggableBucket {}
