using UnityEngine;

/// <summary>
/// Behaviour For the bucket objects which the draggable objects are dragged to.
/// </summary>
[RequireComponent(typeof(Collider))]
public class DraggableBucket: MonoBehaviour
{
    #region Enums
    public enum StateChange
    {
        Scale
    }
    #endregion

    #region Editor Properties

    public StateChange Modify;

    [Range(0.25f, 4f)]
    public float TargettedScale = 1.5f;

    [Range(0f, 4f)]
    public float TransitionDuration = 0.25f;

    #endregion

    #region Private Properties

    /// <summary>
    /// Flag that tells us if this bucket has had something (a dragged object) dragged onto it and that 
    /// object is still above this bucket.
    /// </summary>
    private bool targetted;

    private BoxCollider collider;

    private Vector3? colliderSize;

    #endregion

    #region Public Properties

    /// <summary>
    /// Flag that tells us if this bucket has had something (a dragged object) dragged onto it and that
    /// object is still above this bucket.
    /// </summary>
    public bool Targetted
    {
        get
        {
            return targetted;
        }

        set
        {
            // Only a real change notifies the game state and restarts the tween, so repeated sets
            // of the same value do nothing.
            if (value != targetted)
            {
                targetted = value;

                UnityGameState game = UI.Instance.GameState;

                game.MovementSelected(name, value);

                switch (Modify)
                {
                    case StateChange.Scale:
                    {
                        TransformToScale(targetted ? TargettedScale : 1f, TransitionDuration);
                        break;
                    }
                }
            }
        }
    }

    #endregion

    #region Private Methods

    protected virtual void Awake()
    {
        // RequireComponent only guarantees some Collider, so with a non-box collider the
        // counter-scaling is skipped.
        collider = GetComponent<BoxCollider>();
        
        if (collider != null)
        {
            this.colliderSize = this.collider.size;
        }
    }

    protected virtual void LateUpdate()
    {
        if (collider && colliderSize != null)
        {
            // Counter-scales the box so its world size stays what it was in Awake while the tween
            // grows the transform. For example, a 2-unit box at scale 1.5 gets a local size of
            // 1.333, so the hover area does not grow with the visual.
            collider.size = new Vector3(colliderSize.Value.x / this.transform.localScale.x,
                        colliderSize.Value.y / this.transform.localScale.y,
                        colliderSize.Value.z / this.transform.localScale.z );
        }
    }

    protected virtual void OnDisable()
    {
        // Make sure any running scale transition is finished.
        var s = GetComponent<TransformTweenScale>();

        // Jumps an unfinished tween to its end, so a disabled bucket is left at its final scale.
        if ((s != null) && (s.NormalizedTime < 1.0f))
        {
            s.NormalizedTime = 1.0f;
        }
    }

    private void TransformToScale(float scale, float duration)
    {
        TransformTweenScale s = GetComponent<TransformTweenScale>();

        if (s == null)
        {
            s = gameObject.AddComponent<TransformTweenScale>();
        }

        // Tweening from the current scale lets a reversal mid-transition continue from where it is
        // instead of jumping.
        s.SetFromToCurrentValue();
        s.to = Vector3.one * scale;
        s.duration = duration;
        s.ResetAndPlay(true);
    }

    #endregion
}
