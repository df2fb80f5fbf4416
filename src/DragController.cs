/*
 * Lets the player pick up and move a 2D collider on the Draggable layer, and reports what it
 * overlaps through static events. A tap looks for a Draggable collider under the touch and starts
 * a coroutine that moves that object to the touch point every frame. While a drag is active, a
 * separate ticker checks every 0.025 s what non-Draggable collider the object overlaps. It raises
 * OnDragOverlap on every tick of an overlap and OnOverlapEnd once when it stops. On release,
 * OnDragEnd reports the overlap found at that moment, this class's own handler clears the drag
 * references, and the follow coroutine is stopped.
 */
using UnityEngine;
using FentaTia.GeekyInput;
using System.Collections;

public class DragController : MonoBehaviour
{
    /// <summary>
    /// Set only by the first instance to run Awake; later instances leave it pointing at the first.
    /// </summary>
    public static DragController Instance;
    public delegate void DragHandler(GameObject dragObject);
    public static event DragHandler OnDragStart;
    public delegate void DragHandlerOverlap(GameObject dragObject, GameObject overlapObject);
    /// <summary>
    /// The second argument is the object overlapped at release, or null if there is none.
    /// </summary>
    public static event DragHandlerOverlap OnDragEnd;
    public static event DragHandlerOverlap OnDragOverlap;
    public static event DragHandlerOverlap OnOverlapEnd;
    /// <summary>
    /// True tests the collider's whole bounds box; false tests only the transform's position.
    /// </summary>
    public bool useColliderBoundsOverlap;
    private Coroutine dragRoutine;
    private Transform draggableObjectTrans;
    public Collider2D draggableObject { get; private set; }
    public float dragSmoothSpeed = 2f;

    #region UnityEvent Callbacks

    void Awake()
    {
        // Singleton Assignment
        if (Instance == null)
            Instance = this;

        // Check for Draggable layer existance
        if (LayerMask.GetMask("Draggable") == 0)
            Debug.LogWarning("Missing layer: Draggable");

        // Optimization: SlowUpdate Ticker
        StartCoroutine(SlowUpdate());
        
        // Reseting References after DragEnded (Safe)
        OnDragEnd += onDragEnd;
    }

    /// <summary>
    /// Clearing draggableObjectTrans is what tells SlowUpdate the drag is over.
    /// </summary>
    void onDragEnd(GameObject dragObject, GameObject overlapObj)
    {
        draggableObject = null;
        draggableObjectTrans = null;
    }

    void OnDestroy()
    {
        OnDragEnd -= onDragEnd;
    }

    void Update()
    {
        // TOUCH / MOUSE - DOWN
        if (GeekyInput.TapOnce())
        {
            // Only the Draggable layer is searched, and a missed tap sets draggableObject back to
            // null.
            draggableObject = Physics2D.OverlapPoint(GeekyInput.GetTouch(0).GetWorldPosition(Camera.main), 1 << LayerMask.NameToLayer("Draggable"));
            if (draggableObject)
                StartDragRoutine(draggableObject);
        }

        // TOUCH / MOUSE - UP
        if (GeekyInput.TapReleased())
        {
            // Returning here ends this Update call when nothing is being dragged.
            if (!draggableObject) return;
            
            var overlapObj = GetOverlappingObject(draggableObject.transform, useColliderBoundsOverlap);
            if (OnDragEnd != null)
                OnDragEnd.Invoke(draggableObject.gameObject, overlapObj);
        
            // Stopped after the OnDragEnd listeners run, so the object stays where it was
            // released.
            if (dragRoutine != null)
                StopCoroutine(dragRoutine);
        }

    }

    #endregion

    #region OnDragOverlap Events

    IEnumerator SlowUpdate(float updateTime = 0.025f)
    {
        // Optimization: SlowUpdate for OnDragOverlap and OnDragEnd Calls
        bool readyToEndOverlap = false;
        GameObject lastOverlapObj = null;

        while (true)
        {
            // Set only by DragRoutine and cleared by onDragEnd, so it marks a drag in progress.
            if (draggableObjectTrans)
            {
                GameObject overlapObj = GetOverlappingObject(draggableObjectTrans, useColliderBoundsOverlap);

                // The flag and the last object are only recorded when OnDragOverlap has listeners.
                // The event fires on each tick while the overlap lasts, about 40 times a second,
                // and not only when it begins.
                if (draggableObject && overlapObj && OnDragOverlap != null)
                {
                    readyToEndOverlap = true;
                    lastOverlapObj = overlapObj;
                    OnDragOverlap.Invoke(draggableObject.gameObject, overlapObj);
                }
                else if (!overlapObj && lastOverlapObj && readyToEndOverlap)
                {
                    // Clearing the flag makes OnOverlapEnd fire once for each overlap. Moving
                    // straight from one overlapped object to another takes the first branch, so no
                    // end event is raised for the first object.
                    readyToEndOverlap = false;
                    if (OnOverlapEnd != null)
                        OnOverlapEnd.Invoke(draggableObject.gameObject, lastOverlapObj);
                }
            }
            else
            {
                // No drag: the next drag starts with no overlap of its own.
                readyToEndOverlap = false;
                lastOverlapObj = null;
            }

            // WaitForSeconds uses scaled time, so the ticker halts while Time.timeScale is 0.
            yield return new WaitForSeconds(updateTime);
        }
    }

    /// <summary>
    /// The inverted Draggable mask keeps the dragged object, and any other draggable, from counting
    /// as the overlap. An overlapped object that is inactive in the hierarchy gives null.
    /// </summary>
    GameObject GetOverlappingObject(Transform objToDrag, bool useColliderBounds)
    {
        Collider2D objToDragCollider = objToDrag.GetComponent<Collider2D>();
        Collider2D overlapOn = null;

        // Two options: Use a collider bounds overlap, or use a single point overlap
        if (useColliderBounds) {
            // Tests the axis-aligned box from bounds.min to bounds.max.
            overlapOn = Physics2D.OverlapArea(objToDragCollider.bounds.min, objToDragCollider.bounds.max, ~(1 << LayerMask.NameToLayer("Draggable")));
        } else {
            overlapOn = Physics2D.OverlapPoint(objToDrag.position, ~(1 << LayerMask.NameToLayer("Draggable")));
        }

        // Overlapping object is "Active"
        if (overlapOn && overlapOn.gameObject.activeInHierarchy)
        {
            return overlapOn.gameObject;
        }

        return null;
    }

    #endregion

    #region Drag Routine

    /// <summary>
    /// Also usable by other code to start dragging a collider without a tap.
    /// </summary>
    public void StartDragRoutine(Collider2D objToDrag)
    {
        draggableObject = objToDrag;
        dragRoutine = StartCoroutine(DragRoutine(objToDrag.gameObject));
    }
    
    IEnumerator DragRoutine(GameObject objToDrag)
    {
        // The transform is assigned only when none is held yet.
        if (!draggableObjectTrans)
            draggableObjectTrans = draggableObject.transform;

        // OnDragStart is raised only if GeekyInput.TapHold() is true when the routine begins,
        // which is the same frame as the tap.
        if (GeekyInput.TapHold())
            if (OnDragStart != null)
                OnDragStart.Invoke(draggableObject.gameObject);

        while (true)
        {
            if (objToDrag && draggableObjectTrans)
            {
                Vector2 mWorldPos = GeekyInput.GetTouch(0).GetWorldPosition(Camera.main);
                // The object keeps its own z, so only x and y follow the touch.
                Vector3 mVecPos = new Vector3(mWorldPos.x, mWorldPos.y, draggableObjectTrans.position.z);
                // The position is set directly each frame with no smoothing.
                draggableObjectTrans.position = mVecPos;
            }

            yield return null;
        }
    }

    #endregion

}
