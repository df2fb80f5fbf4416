/*
 * Runs a pool level in three phases that each wait on the one before. First, rubber rings are
 * handed to three shuffled children and they get into the pool. Then a tap-driven race runs, and
 * finally a podium scene responds to taps. After the shuffle, the child in slot 2
 * (shuffledIndices[2]) is the player's: its ring and its body must be dragged by the player, and
 * the waits in MoveRings and MoveChildren only end when onDragEnd changes that child's animation.
 * The shuffledIndices, rings, childrenSpine and compResults state is shared across all the
 * coroutines.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using FentaTia;
using static FentaTia.GeekyExtensions;
using FentaTia.GeekyMath;
using FentaTia.GeekyInput;
using Random = UnityEngine.Random;

public class LevelPool : BaseLevel
{
    /// <summary>
    /// Created in CreateRubberRings with the same indexing as children, so rings[k] belongs to
    /// children[k].
    /// </summary>
    private GameObject[] rings;
    /// <summary>
    /// Maps slot order to child index after the shuffle; entry 2 is always treated as the player's
    /// child, entries 0 and 1 as the computer racers.
    /// </summary>
    private int[] shuffledIndices = { 0, 1, 2 };
    private SkeletonAnimation[] childrenSpine = new SkeletonAnimation[3];
    /// <summary>
    /// Slot-2 position saved after the shuffle, so onDragEnd can place the dropped player child 2
    /// units right of it, in line with the other two.
    /// </summary>
    private Vector3 lastChildBasePos;
    /// <summary>
    /// Finish order built during the race; RunPoolFinalAction reads entry i as the occupant of
    /// competitionPlaces[i].
    /// </summary>
    List<Transform> compResults = new List<Transform>(3);
    private FingerHint fingerHint;
    [Space]
    public Transform camTrans;
    public GameObject poolBg;
    public GameObject poolBgFinal;
    [Space]
    public Transform[] children;
    public Transform[] competitionPlaces;
    public Sprite[] ringSprites;
    public Sprite[] digitSprites;
    public Sprite fingerHintSprite;
    public GameObject konfettiPrefab;


    /// <summary>
    /// Caches each child's SkeletonAnimation; the fixed array of 3 and ShuffleChildren both assume
    /// exactly three children.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        for (var i = 0; i < children.Length; i++)
        {
            childrenSpine[i] = children[i].GetComponent<SkeletonAnimation>();
        }
        ShuffleChildren();
        // The drag handlers are removed again in OnDestroy.
        DragController.OnDragEnd += onDragEnd;
        DragController.OnDragStart += onDragStart;
    }

    IEnumerator Start()
    {
        yield return null;
        // Ring creation runs on its own; only the fixed 2.5 s wait, not that coroutine's end,
        // gates MoveRings.
        StartCoroutine(CreateRubberRings());
        yield return new WaitForSeconds(2.5f);
        yield return StartCoroutine(MoveRings());
        StartCoroutine(MoveChildren());
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        DragController.OnDragStart -= onDragStart;
        DragController.OnDragEnd -= onDragEnd;
    }

    /// <summary>
    /// Slot positions are copied before anything moves, so every child lands on an original slot.
    /// Example: shuffled {2,0,1} puts children[2] in slot 0, children[0] in slot 1 and children[1]
    /// in slot 2, which makes children[1] the player's child.
    /// </summary>
    private void ShuffleChildren()
    {
        shuffledIndices.Shuffle();
        Vector3[] slotPositions = 
        {
            children[0].position,
            children[1].position,
            children[2].position
        };
        for (int i = 0; i < children.Length; i++)
        {
            children[shuffledIndices[i]].position = slotPositions[i];
            // Sorting order follows the slot, so the slot-2 child draws above the other two.
            children[shuffledIndices[i]].GetComponent<MeshRenderer>().sortingOrder = i;
        }
        lastChildBasePos = children[shuffledIndices[2]].position;
    }

    IEnumerator CreateRubberRings()
    {
        rings = new GameObject[children.Length];
        for (int i = 0; i < children.Length; i++)
        {
            rings[i] = new GameObject(children[i].name + "RubberRing",
                                      typeof(SpriteRenderer));
            rings[i].transform.localScale = Vector3.zero;
            SpriteRenderer ringSR = rings[i].GetComponent<SpriteRenderer>();
            ringSR.sprite = ringSprites[i];
            ringSR.sortingLayerName = "Highest";
            Vector3 pos = new Vector3(-1f, -2f, 0);
            // x works out to -1 + 2i + ring width. For example, i = 1 with a 1.5-wide sprite gives
            // 2.5. z steps back 0.1 per ring.
            rings[i].transform.position = new Vector3(pos.x + i + ringSR.bounds.size.x + i, pos.y, pos.z - i * 0.1f);
            BoxCollider2D collider = rings[i].AddComponent<BoxCollider2D>();
            // The collider is sized from the sprite's bounds so the ring can be hit for dragging.
            collider.size = ringSprites[i].bounds.size;
            // Each ring pops in by overshooting to 1.2 scale in 0.3 s, then settling to 1 in 0.15
            // s, before the next ring is made.
            yield return Lerp.Vector3(val =>
            {
                if (rings[i])
                {
                    rings[i].transform.localScale = val;
                }
            }, Vector3.zero, Vector3.one * 1.2f, 0.3f, Lerp.LerpType.Smoothstep);
            yield return Lerp.Vector3(val =>
            {
                if (rings[i])
                {
                    rings[i].transform.localScale = val;
                }
            }, Vector3.one * 1.2f, Vector3.one, 0.15f, Lerp.LerpType.Smoothstep);
        }
    }

    IEnumerator MoveRings(float duration = 1f)
    {
        // The player's child turns happy and only its ring becomes draggable; the other two rings
        // are flown in by code below.
        childrenSpine[shuffledIndices[2]].state.SetAnimation(0, "happy", true);
        rings[shuffledIndices[2]].layer = LayerMask.NameToLayer("Draggable");
        for (int i = 0; i < 2; i++)
        {
            Vector3 ringStartPos = rings[shuffledIndices[i]].transform.position;
            Vector3 ringEndPos = children[shuffledIndices[i]].position;
            float time = 0f;
            AudioManager.PlayAudio(5, 0);
            while (time < duration)
            {
                float t = time / duration;
                // Smoothstep easing, for example t = 0.25 becomes 0.0625 × 2.5 = 0.15625, so
                // motion starts and ends slowly.
                t = t * t * (3f - 2f * t);
                // The curve uses a fixed control point, so the ring arcs on its way from its start
                // spot to the child while shrinking to 0.5 × 0.65.
                rings[shuffledIndices[i]].transform.position = GeekyMath
                                                        .CalculateBezierPoint(t, ringStartPos, ringEndPos, new Vector3(1.85f, 0.47f, 0f));
                rings[shuffledIndices[i]].transform.localScale = Vector3
                                                          .Lerp(Vector3.one, new Vector3(0.5f, 0.65f, 1f), t);
                time += Time.deltaTime;
                yield return null;
            }
            AudioManager.PlayAudio(5, 1);
            childrenSpine[shuffledIndices[i]].state.SetAnimation(0, "idle", true);
            childrenSpine[shuffledIndices[i]].skeleton.SetToSetupPose();
            // The ring is hidden once it reaches the child, and the child returns to idle as if
            // wearing it.
            rings[shuffledIndices[i]].SetActive(false);
            yield return new WaitForSeconds(0.3f);
        }
        // Blocks until onDragEnd sets the player's child to idle, that is, until the player has
        // dropped their ring.
        while (childrenSpine[shuffledIndices[2]].AnimationName != "idle")
        {
            yield return null;
        }
    }

    IEnumerator MoveChildren(float duration = 0.5f)
    {
        // The player's child becomes draggable; the two computer children slide 2 units right into
        // the pool one after another.
        children[shuffledIndices[2]].gameObject.layer = LayerMask.NameToLayer("Draggable");
        for (int i = 0; i < 2; i++)
        {
            Vector3 startPos = children[shuffledIndices[i]].position;
            Vector3 endPos = startPos;
            endPos.x += 2f;
            yield return Lerp.Vector3(val =>
            {
                children[shuffledIndices[i]].position = val;
            }, startPos, endPos, duration, Lerp.LerpType.Smoothstep);
            childrenSpine[shuffledIndices[i]].state.SetAnimation(0, "idle_inPool", true);
            AudioManager.PlayAudio(5, 2);
        }
        // Blocks until onDragEnd switches the player's child to idle_inPool after it is dragged,
        // and only then does the race start.
        while (childrenSpine[shuffledIndices[2]].AnimationName != "idle_inPool")
        {
            yield return null;
        }
        StartCoroutine(SpeedSwimming());
    }

    void onDragStart(GameObject dragObject)
    {
        // Rings are named child name plus RubberRing in CreateRubberRings, so this matches ring
        // drags only.
        if (dragObject.name.Contains("Ring"))
        {
            AudioManager.PlayAudio(5, 0);
        }
    }

    /// <summary>
    /// overlapObject is not checked, so dropping anywhere counts as finishing that drag.
    /// </summary>
    void onDragEnd(GameObject dragObject, GameObject overlapObject)
    {
        // Dropping the player's ring hides it and sets the child to idle, which releases the wait
        // at the end of MoveRings.
        if (dragObject == rings[shuffledIndices[2]])
        {
            SkeletonAnimation changedChild = childrenSpine[shuffledIndices[2]];
            dragObject.SetActive(false);
            changedChild.state.SetAnimation(0, "idle", true);
            changedChild.skeleton.SetToSetupPose();
            AudioManager.PlayAudio(5, 1);
        }
        else if (dragObject.transform == children[shuffledIndices[2]])
        {
            // Dropping the player's child snaps it to its slot plus 2 on x, gives it idle_inPool,
            // which releases MoveChildren's wait, and puts it back on Default so it can no longer
            // be dragged.
            Transform playerChild = children[shuffledIndices[2]];
            childrenSpine[shuffledIndices[2]].state.SetAnimation(0, "idle_inPool", true);
            children[shuffledIndices[2]].gameObject.layer = LayerMask.NameToLayer("Default");
            playerChild.position = lastChildBasePos;
            playerChild.position += new Vector3(2f, 0f, 0f);
            AudioManager.PlayAudio(5, 2);
        }
    }

    /// <summary>
    /// Shows the countdown digits, waits for a first touch to clear the finger hint, then runs the
    /// race until the player's child reaches finishPos.
    /// </summary>
    IEnumerator SpeedSwimming(float countdownTime = 1f)
    {
        GameObject digitObj = new GameObject("digit",
                                             typeof(SpriteRenderer));
        SpriteRenderer digitSR = digitObj.GetComponent<SpriteRenderer>();
        Vector3 startScale = Vector3.one * 1.5f;
        digitSR.sortingLayerName = "Highest";
        digitSR.sortingOrder = 10;
        for (int i = 0; i < digitSprites.Length; i++)
        {
            // Clip index 3 + i means each digit sprite has its own sound.
            AudioManager.PlayAudio(5, 3 + i, true);
            digitObj.transform.localScale = startScale;
            digitSR.sprite = digitSprites[i];
            // The fade is not yielded, so it runs alongside the yielded scale from 1.5 to 0.85,
            // and both last countdownTime per digit.
            Lerp.Color(delegate (Color clr) { digitSR.color = clr; },
                       digitSR.color.UseWithCustomAlpha(1f),
                       digitSR.color.UseWithCustomAlpha(0f),
                       countdownTime);   
            yield return Lerp.Vector3(delegate (Vector3 val) { digitObj.transform.localScale = val; },
                                      startScale,
                                      Vector3.one * 0.85f,
                                      countdownTime);
        }
        Destroy(digitObj);
        fingerHint = new FingerHint(fingerHintSprite,
                                    new Vector2(Camera.main.GetWidth() / 6, Camera.main.GetHeight() / 10),
                                    scaleModifier: 0.6f);
        // The race waits here until any touch removes the finger hint.
        while (fingerHint != null)
        {
            if (GeekyInput.HasTouches())
            {
                Destroy(fingerHint.gameObject);
                fingerHint = null;
            }
            yield return null;
        }

        bool comDone = false;
        float[] compMoveSpd = new float[2];
        // tapCharge: each tap adds 1, and speed is tapCharge * tapMul, so 5 taps give 0.01 per
        // frame, reaching the 0.03 cap at 15 taps.
        float tapCharge = 0;
        float tapMul = 0.002f;
        float timeModifier = 10f;
        float finishPos = 23f;
        float manModifier = 8f;

        // Each computer racer gets its own small random base speed, per frame, on top of a shared
        // boost below.
        compMoveSpd[0] = Random.Range(0.0005f, 0.0009f);
        compMoveSpd[1] = Random.Range(0.0005f, 0.0009f);
        foreach (var child in childrenSpine)
        {
            child.state.SetAnimation(0, "swim", true);
        }
        float currentTimeScale = 0f;
        float lastTapTime = -1f;
        const float tapCooldown = 1f;
        while (!comDone)
        {
            if (GeekyInput.TapOnce())
            {
                AudioManager.PlayAudio(5, 6);
                tapCharge += 1f;
                lastTapTime = Time.time;
            }
            // The speed is taken before this frame's drain, so a drain only affects the next
            // frame's movement.
            currentTimeScale = tapCharge * tapMul;
            // After 1 s without a tap the charge drains at 10 per second; it may dip slightly below
            // zero, which stops movement through the currentTimeScale > 0 check.
            if (Time.time - lastTapTime > tapCooldown && tapCharge > 0)
            {
                tapCharge -= Time.deltaTime * timeModifier;
            }
            if (currentTimeScale > 0)
            {
                // The player moves per frame, capped at 0.03. The animation switches between swim
                // and idle_inPool whenever movement starts or stops.
                children[shuffledIndices[2]].position += new Vector3(Mathf.Clamp(currentTimeScale, 0f, 0.03f), 0, 0);
                if (childrenSpine[shuffledIndices[2]].AnimationName == "idle_inPool")
                {
                    childrenSpine[shuffledIndices[2]].state.SetAnimation(0, "swim", true);
                    childrenSpine[shuffledIndices[2]].skeleton.SetToSetupPose();
                }
            }
            else if (childrenSpine[shuffledIndices[2]].AnimationName == "swim")
            {
                childrenSpine[shuffledIndices[2]].state.SetAnimation(0, "idle_inPool", true);
                childrenSpine[shuffledIndices[2]].skeleton.SetToSetupPose();
            }
            for (int i = 0; i < 2; i++)
            {
                Vector3 position = children[shuffledIndices[i]].position;
                if (position.x < finishPos - .5f)
                {
                    // Per frame: 0.0005 to 0.0009 plus 8 × 0.002 = 0.016, so about 0.0165 to
                    // 0.0169 until x reaches 22.5.
                    children[shuffledIndices[i]].position += new Vector3(compMoveSpd[i] + manModifier * tapMul, 0f, 0f);
                } 
                else
                {
                    // A computer racer that passes 22.5 is recorded once, in arrival order, and
                    // stops to idle in the pool.
                    if (!compResults.Contains(children[shuffledIndices[i]]))
                    {
                        compResults.Add(children[shuffledIndices[i]]);
                        Debug.Log(children[shuffledIndices[i]].name);
                        childrenSpine[shuffledIndices[i]].state.SetAnimation(0, "idle_inPool", true);
                        childrenSpine[shuffledIndices[i]].skeleton.SetToSetupPose();
                    }
                }
            }
            // The camera eases a deltaTime fraction of the way toward a point a third of a screen
            // ahead of the player each frame.
            float cameraX = Mathf.Lerp(camTrans.position.x, 
                                       (children[shuffledIndices[2]].position.x + Camera.main.GetWidth() / 3) , 
                                       Time.deltaTime);
            // The borders are the background's edges, pulled in by half a screen width, so the
            // clamped camera never shows past the pool sprite.
            float borderR = poolBg.transform.localPosition.x + poolBg.GetComponent<SpriteRenderer>().sprite.bounds.size.x / 2;
            float borderL = poolBg.transform.localPosition.x - poolBg.GetComponent<SpriteRenderer>().sprite.bounds.size.x / 2;
            borderR -= Camera.main.GetWidth() / 2;
            borderL += Camera.main.GetWidth() / 2;
            camTrans.position = new Vector3(Mathf.Clamp(cameraX, borderL, borderR), camTrans.position.y, camTrans.position.z);
            // The race ends when the player reaches 23. The player is added if not already placed,
            // then any unplaced computer racers follow, furthest ahead first.
            if (children[shuffledIndices[2]].position.x >= finishPos)
            {
                comDone = true;
                if (!compResults.Contains(children[shuffledIndices[2]]))
                {
                    compResults.Add(children[shuffledIndices[2]]);
                }
                List<Transform> leftRightChildren = new List<Transform>(2);
                leftRightChildren.Add(children[shuffledIndices[0]]);
                leftRightChildren.Add(children[shuffledIndices[1]]);
                leftRightChildren.Sort((left, right) => right.position.x.CompareTo(left.position.x));
                foreach (Transform child in leftRightChildren)
                {
                    if(!compResults.Contains(child))
                    {
                        compResults.Add(child);
                    }
                }
                compResults.AddRange(leftRightChildren);
            }
            yield return null;
        }

        RunPoolFinalAction();
    }

    void RunPoolFinalAction()
    {
        konfettiPrefab.Spawn();
        // The camera is reset to the origin for the final background; placement then uses
        // compResults order, so finish order i goes to competitionPlaces[i].
        camTrans.position = new Vector3(0f, 0f, -10f);
        poolBgFinal.SetActive(true);
        poolBg.SetActive(false);
        foreach (var child in childrenSpine)
        {
            child.SetAnimation(0, "happy2", true);
        }
        buttonNextLevel.interactable = true;
        AudioManager.PlayAudio(5, 7);
        for (int i = 0; i < children.Length; i++)
        {
            compResults[i].position = competitionPlaces[i].position;
        }
        StartCoroutine(ReactionResponse()); 
    }

    /// <summary>
    /// Runs for the rest of the level. Tapping a child that is showing happy2 plays a one-shot tap
    /// animation with a sound.
    /// </summary>
    IEnumerator ReactionResponse()
    {

        while (true)
        {
            if (GeekyInput.TapOnce())
            {
                Collider2D rcHit = Physics2D.OverlapPoint(GeekyInput.GetTouch(0).GetWorldPosition(Camera.main));
                if (rcHit && rcHit.tag == "Child")
                {
                    SkeletonAnimation child = rcHit.GetComponent<SkeletonAnimation>();
                    if (child.AnimationName == "happy2")
                    {
                        // Declared before assignment so the handler can unsubscribe itself on
                        // completion before restoring the looping happy2.
                        Spine.AnimationState.CompleteDelegate onAnimComplete = null;
                        onAnimComplete = delegate (Spine.AnimationState state, int trackIndex, int loopCount)
                        {
                            if (child.state.GetCurrent(0) != null)
                            {
                                child.state.GetCurrent(0).Complete -= onAnimComplete;
                            }
                            child.state.SetAnimation(0, "happy2", true);
                            child.skeleton.SetToSetupPose();
                        };
                        child.state.SetAnimation(0, "tap", false).Complete += onAnimComplete;
                        AudioManager.PlayAudio(5, Random.Range(8, 9), true);
                    }
                }
            }
            yield return null;
        }
    } 
}
