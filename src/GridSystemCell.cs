/*
 * Drives one grid cell through spawning, dismantling into a hole, repairing, and becoming an
 * obstacle or unplayable. The visible cube (m_cell) is scaled by tweens keyed by this object's
 * instance id, and each tween's completion callback sets the next state, adjusts the hole collider
 * and renderer, and may fire a one-shot callback. SetState applies side effects in the grid
 * manager, such as spawning or removing a patch, before storing the new state. An optional touch
 * icon is shown or hidden with its own tween. A trigger collider on the cube is enabled only while
 * the cell is a hole and makes entering units fall.
 */
using DigitalRuby.Tween;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class GridSystemCell : MonoBehaviour
{
    [Serializable]
    public class TouchIcon
    {
        /// <summary>
        /// Maps a touch input to the sprite shown on the cell.
        /// </summary>
        public TouchDisplay.Touch touch;
        public Sprite sprite;
    }

    [SerializeField]
    private List<TouchIcon> m_touchIcons = new List<TouchIcon>();

    public float m_showIconTime = 0.2f;
    public float m_spawnCellTime = 2f;

    public enum CellState
    {
        /// <summary>
        /// when the CELL is null
        /// </summary>
        Unavailable,
        /// <summary>
        /// when the cell is been spawned
        /// </summary>
        Spawning,
        /// <summary>
        /// When the cell is been dissmantled
        /// </summary>
        Dismantling,
        /// <summary>
        /// When the cell is being repaired
        /// </summary>
        Repairing,
        /// <summary>
        /// When the cell is dismantled
        /// </summary>
        Dismantled,
        /// <summary>
        /// When its ok
        /// </summary>
        Healthy,
        /// <summary>
        /// If the trap revive the cell as an obstacle couldn't do nothing more
        /// </summary>
        Obstacle,
        /// <summary>
        /// When the cell is blocked and can't be played anymore
        /// </summary>
        Unplayable
    }

    private CellState m_cellState = CellState.Unavailable;
    /// <summary>
    /// Set by SpawnDelayed but not cancelled through CancelChangeState, which stops only
    /// changeStateTween.
    /// </summary>
    private Coroutine changeStateCoroutine;
    /// <summary>
    /// The current dismantle or repair tween; cleared by its completion callback so a later cancel
    /// does nothing.
    /// </summary>
    private FloatTween changeStateTween;
    private FloatTween changeIconVisibilityTween;

    public MeshRenderer m_cubeMeshRenderer;

    private Renderer m_renderer;

    [SerializeField]
    private Color m_unavailableColor;
    [SerializeField]
    private Color m_spawningColor;
    [SerializeField]
    private Color m_dismantlingColor;
    [SerializeField]
    private Color m_repairingColor;
    [SerializeField]
    private Color m_dismantledColor;
    [SerializeField]
    private Color m_healthyColor;

    [SerializeField]
    private Image m_icon;
    public GameObject m_cell;

    private BoxCollider m_holeBoxCollider;
    private NavMeshObstacle m_obstacle;

    public System.Action OnRepairAction;
    public System.Action OnDismantleAction;

    void Awake()
    {
        // m_cell must have a Renderer and a BoxCollider, and this GameObject must have a
        // NavMeshObstacle, or the lookups below return null.
        m_renderer = m_cell.GetComponent<Renderer>();

        // The cube starts invisible at scale zero until a spawn grows it.
        m_cell.transform.localScale = Vector3.zero;
        SetState(CellState.Unavailable);

        m_icon.enabled = false;
        m_icon.sprite = null;
        m_holeBoxCollider = m_cell.GetComponent<BoxCollider>();
        m_holeBoxCollider.enabled = false;
        m_obstacle = GetComponent<NavMeshObstacle>();
        m_obstacle.enabled = false;
    }

    /// <summary>
    /// Only fires while the hole collider is enabled and still a trigger, that is after a dismantle
    /// and before a repair or an unplayable mark.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        UnitMovement unitMovement = other.gameObject.GetComponent<UnitMovement>();
        if (unitMovement != null)
        {
            unitMovement.FallInHole();
        }
    }

    void SpawnAnimation()
    {
        Action<ITween<float>> updateScale = delegate (ITween<float> t)
        {
            float newScaleSize = t.CurrentValue;
            m_cell.transform.localScale = new Vector3(newScaleSize, newScaleSize, newScaleSize);
        };

        // A cell marked unplayable during the spawn keeps that state instead of becoming healthy.
        Action<ITween<float>> completeScale = delegate (ITween<float> t)
        {
            if (m_cellState != CellState.Unplayable)
            {
                SetState(CellState.Healthy);
            }
        };

        // The cube grows from 0 to 1 over m_spawnCellTime seconds, 2 by default.
        TweenFactory.Tween("SpawnCell" + gameObject.GetInstanceID(), 0.0f, 1.0f, m_spawnCellTime, TweenScaleFunctions.CubicEaseInOut, updateScale, completeScale);
    }

    IEnumerator SpawnDelayedCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        SpawnAnimation();
    }

    void CancelChangeState()
    {
        if (changeStateTween != null)
        {
            // DoNotModify leaves the cube at whatever scale it had reached.
            changeStateTween.Stop(TweenStopBehavior.DoNotModify);
            changeStateTween = null;
        }
    }

    void CancelIconVisibilityChange()
    {
        if (changeIconVisibilityTween != null)
        {
            changeIconVisibilityTween.Stop(TweenStopBehavior.DoNotModify);
            changeIconVisibilityTween = null;
        }
    }

    /// <summary>
    /// Sets the state directly rather than through SetState, which itself calls this method for
    /// Obstacle; it enables the navmesh obstacle and asks the grid to draw an obstacle patch.
    /// </summary>
    public void SetAsObstacle()
    {
        m_cellState = CellState.Obstacle;
        m_obstacle.enabled = true;
        GridSystemManager.Instance.SpawnPatch(CellState.Obstacle, this);
    }

    /// <summary>
    /// Set the icon of the cell.
    /// </summary>
    /// <param name="touch">The touch corresponding to the icon.</param>
    /// <param name="enabled">Sets to true if the icon have to be visible. False if not.</param>
    public void SetIcon(TouchDisplay.Touch touch, bool enabled)
    {
        // Looks up the entry whose touch matches; the sprite is assigned after the show or hide
        // tween has started.
        TouchIcon touchIcon = m_touchIcons.Find(delegate (TouchIcon x)
        {
            return x.touch == touch;
        });

        if (enabled)
        {
            ShowIcon();
        }
        else
        {
            HideIcon();
        }

        m_icon.sprite = touchIcon.sprite;
    }

    /// <summary>
    /// Show the icon with smooth animation.
    /// </summary>
    void ShowIcon()
    {
        CancelIconVisibilityChange();

        m_icon.enabled = true;

        Action<ITween<float>> updateScale = delegate (ITween<float> t)
        {
            float newScaleSize = t.CurrentValue;
            m_icon.transform.localScale = new Vector3(newScaleSize, newScaleSize, newScaleSize);
        };


        // The show tween always starts from zero and ends at 0.6, not full size.
        m_icon.transform.localScale = Vector3.zero;

        changeIconVisibilityTween = TweenFactory.Tween("ShowIcon" + gameObject.GetInstanceID(), 0.0f, 0.6f, m_showIconTime, TweenScaleFunctions.SineEaseInOut, updateScale, null);
    }

    /// <summary>
    /// Hide the icon of the cell.
    /// </summary>
    void HideIcon()
    {
        CancelIconVisibilityChange();

        // The image stays enabled while it shrinks and is disabled only by the completion
        // callback.
        m_icon.enabled = true;

        Action<ITween<float>> updateScale = delegate (ITween<float> t)
        {
            float newScaleSize = t.CurrentValue;
            m_icon.transform.localScale = new Vector3(newScaleSize, newScaleSize, newScaleSize);

            Debug.Log("Hide " + newScaleSize);
        };

        Action<ITween<float>> completeScale = delegate (ITween<float> t)
        {
            m_icon.enabled = false;
        };


        // The scale is set to one here, then the tween drives it from 0.6 down to 0 over
        // m_showIconTime.
        m_icon.transform.localScale = Vector3.one;
        changeIconVisibilityTween = TweenFactory.Tween("HideIcon" + gameObject.GetInstanceID(), 0.6f, 0f, m_showIconTime, TweenScaleFunctions.SineEaseInOut, updateScale, completeScale);
    }

    public void SpawnDelayed(float delay)
    {
        // Only an unavailable cell can spawn; switching to Spawning at once means a second call
        // during the delay does nothing.
        if (m_cellState == CellState.Unavailable)
        {
            SetState(CellState.Spawning);
            changeStateCoroutine = StartCoroutine(SpawnDelayedCoroutine(delay));
        }
    }

    /// <summary>
    /// Spawn the cube.
    /// </summary>
    public void Spawn()
    {
        if (m_cellState == CellState.Unavailable)
        {
            SetState(CellState.Spawning);
            SpawnAnimation();
        }
    }

    /// <summary>
    /// Hide the cell.
    /// </summary>
    /// <param name="duration">The amount of time the cell will be dig before disappear</param>
    public void Dismantle(float duration)
    {
        // Obstacle cells cannot be dismantled; the call logs an error and returns.
        if (m_cellState == CellState.Obstacle)
        {
            Debug.LogError("obstacle try to be dismantle");
            return;
        }

        // Stops a running repair so its completion callback cannot set Healthy afterwards.
        CancelChangeState();

        SetState(CellState.Dismantling);
        SoundManager.Instance.Play(SoundManager.SoundName.DismantlingCell, transform.position);


        Action<ITween<float>> updateScale = delegate (ITween<float> t)
        {
            // The tween runs 0 to 1, so the scale goes 1 to 0: at a value of 0.25 the cube is at
            // 0.75.
            float newScaleSize = 1 - t.CurrentValue;
            m_cell.transform.localScale = new Vector3(newScaleSize, newScaleSize, newScaleSize);

            Debug.Log(t.CurrentValue);
        };

        Action<ITween<float>> completeScale = delegate (ITween<float> t)
        {
            SetState(CellState.Dismantled);
            SoundManager.Instance.Play(SoundManager.SoundName.DismantledCell, transform.position);
            // The scale is restored to one but the renderer is hidden, so Repair can show the cube
            // again from a known state.
            m_cell.transform.localScale = Vector3.one;
            m_renderer.enabled = false;
            // The icon reappears on the hole only if a sprite was assigned.
            m_icon.enabled = m_icon.sprite != null;

            changeStateTween = null;
            // Turns the cell into a hole that triggers OnTriggerEnter.
            m_holeBoxCollider.enabled = true;

            if (OnDismantleAction != null)
            {
                OnDismantleAction.Invoke();
            }
            // The callback is one-shot; callers must assign it again before each dismantle.
            OnDismantleAction = null;
        };

        changeStateTween = TweenFactory.Tween("DismantleCell" + gameObject.GetInstanceID(), 0.0f, 1.0f, duration, TweenScaleFunctions.CubicEaseInOut, updateScale, completeScale);
    }

    /// <summary>
    /// Reveal the cell.
    /// </summary>
    /// <param name="duration">The amount of time the cell will be filled back.</param>
    public void Repair(float duration)
    {
        if (m_cellState == CellState.Obstacle)
        {
            Debug.LogError("obstacle try to be repair");
            return;
        }

        // Stops a running dismantle so its completion does not reopen the hole after repair
        // begins.
        CancelChangeState();
        // Through SetState, entering Repairing removes the patch at this cell's position.
        SetState(CellState.Repairing);
        SoundManager.Instance.Play(SoundManager.SoundName.RepairingCell, transform.position);
        m_cell.transform.localScale = Vector3.zero;
        m_renderer.enabled = true;
        m_icon.enabled = false;

        Action<ITween<float>> updateScale = delegate (ITween<float> t)
        {
            float newScaleSize = t.CurrentValue;
            m_cell.transform.localScale = new Vector3(newScaleSize, newScaleSize, newScaleSize);
        };

        Action<ITween<float>> completeScale = delegate (ITween<float> t)
        {
            SetState(CellState.Healthy);
            SoundManager.Instance.Play(SoundManager.SoundName.RepairedCell, transform.position);
            changeStateTween = null;
            // Closing the trigger stops units from falling into the repaired cell.
            m_holeBoxCollider.enabled = false;
            if (OnRepairAction != null)
            {
                OnRepairAction.Invoke();
            }
            // Also one-shot, like OnDismantleAction.
            OnRepairAction = null;
        };

        changeStateTween = TweenFactory.Tween("RepairCell" + gameObject.GetInstanceID(), 0.0f, 1.0f, duration, TweenScaleFunctions.CubicEaseInOut, updateScale, completeScale);
    }

    public CellState GetState()
    {
        return m_cellState;
    }

    void SetState(CellState cellState)
    {
        // Side effects run before the state is stored, so the grid manager may still read the old
        // state during them.
        switch (cellState)
        {
            case CellState.Healthy:
                break;
            case CellState.Unavailable:
                break;
            case CellState.Spawning:
                break;
            case CellState.Dismantling:
                break;
            case CellState.Repairing:
                GridSystemManager.Instance.RemovePatch(transform.position);
                break;
            case CellState.Dismantled:
                GridSystemManager.Instance.SpawnPatch(CellState.Dismantled, this);
                break;
            case CellState.Obstacle:
                // SetAsObstacle and MarkedAsUnplayable set m_cellState themselves; the assignment
                // below then writes the same value again.
                SetAsObstacle();
                break;
            case CellState.Unplayable:
                MarkedAsUnplayable();
                break;
        }

        m_cellState = cellState;
    }

    /// <summary>
    /// Has no effect unless the cell is an obstacle; it removes the patch, shows the healthy colour
    /// and stops blocking navigation.
    /// </summary>
    public void RemoveObstacle()
    {
        if (m_cellState == CellState.Obstacle)
        {
            GridSystemManager.Instance.RemovePatch(transform.position);
            m_cellState = CellState.Healthy;
            m_renderer.material.color = m_healthyColor;
            m_obstacle.enabled = false;
        }
    }

    public void MarkedAsUnplayable()
    {
        m_cellState = CellState.Unplayable;
        m_holeBoxCollider.enabled = true;
        // A solid collider plus the navmesh obstacle block units physically and for pathfinding,
        // and OnTriggerEnter no longer fires.
        m_holeBoxCollider.isTrigger = false;
        m_obstacle.enabled = true;
    }

    public void SetIconAsNull()
    {
        m_icon.sprite = null;
        m_icon.enabled = m_icon.sprite != null;
        // Drops the reference to the state tween without stopping it.
        changeStateTween = null;
    }

    /// <summary>
    /// Stops both tweens so their callbacks no longer run against this destroyed cell.
    /// </summary>
    public void OnDestroy()
    {
        CancelChangeState();
        CancelIconVisibilityChange();
    }
}
