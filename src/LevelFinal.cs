/*
 * Runs the closing scene. After a two-second pause, each child in turn walks forward and waits for
 * the player to drag the matching bag onto it, then walks back to the bus, waves and is hidden.
 * Once every child has boarded, the bus sprite switches to closed and the bus drives off screen
 * before the next level loads. GiveBagsRoutine and onDragEnd share two pieces of state:
 * activeChild names the child that may receive a bag, and that child's Spine animation switching
 * to idle_bag ends the wait.
 */
using System.Collections;
using UnityEngine;
using Spine;
using System.Linq;
using System.Collections.Generic;
using FentaTia;
using static FentaTia.GeekyExtensions;
using Spine.Unity;

public class LevelFinal : BaseLevel
{
    public Transform bus;
    public Sprite busClosedSprite;
    public Transform[] children;
	public Transform[] bags;

    /// <summary>
    /// Cached in Awake and index-aligned with children.
    /// </summary>
    private SkeletonAnimation[] childrenSpines;

    private Collider2D[] bagColliders;

    /// <summary>
    /// The only name onDragEnd accepts a bag for; it is empty until the first child arrives and is
    /// never cleared afterwards.
    /// </summary>
    private string activeChild = string.Empty;

    protected override void Awake()
    {
        base.Awake();
        // The same index reads both children and bags, so bags needs at least as many entries as
        // children.
        for (int i = 0; i < children.Length; i++)
        {
            basePositions.Add(children[i], children[i].position);
            basePositions.Add(bags[i], bags[i].position);
        }

        bagColliders = new Collider2D[bags.Length];
        for (int i = 0; i < bags.Length; i++)
        {
            bagColliders[i] = bags[i].GetComponent<Collider2D>();
        }

        childrenSpines = new SkeletonAnimation[children.Length];
        for (int i = 0; i < children.Length; i++)
        {
            childrenSpines[i] = children[i].GetComponent<SkeletonAnimation>();
        }

        // The event is reached through the type name, so OnDestroy removes the handler to stop a
        // destroyed level from still receiving drops.
        DragController.OnDragEnd += onDragEnd;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        DragController.OnDragEnd -= onDragEnd;
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, and each step waits for the previous one, so
    /// the bus leaves only after every child has boarded.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitForSeconds(2f);
        yield return StartCoroutine(GiveBagsRoutine());
        yield return StartCoroutine(BusDisappearanceRoutine());

        LoadNextLevel();
    }


    IEnumerator GiveBagsRoutine(float movementTime = 2.5f)
    {
        for (int i = 0; i < children.Length; i++)
        {
            childrenSpines[i].SetAnimation(0, "walk", true);
            children[i].GetComponent<Renderer>().sortingOrder = 1;

            AudioManager.PlayAudio(6, 0);

            // The scale tween from 0.7 to 1.3 is not awaited; the position tween below uses the
            // same movementTime, so both finish together.
            Lerp.Float((value) => { if (children[i]) children[i].localScale = new Vector3(value, value, 1f); }, 0.7f, 1.3f,
                movementTime, Lerp.LerpType.Smoothstep);

            // The front spot keeps the child's x and moves it to y 0 and z -5.
            Vector3 childBag = new Vector3(children[i].position.x, 0f, -5f);
            yield return Lerp.Vector3((vec) => { if (children[i]) children[i].position = vec; }, children[i].position, childBag,
                movementTime, Lerp.LerpType.Smoothstep);

            // Enabling the colliders also snaps every bag back to its start position.
            SetBagColliders(true);
            childrenSpines[i].state.SetAnimation(0, "idle", true);
            // This opens the drop check in onDragEnd, and the loop below yields each frame until
            // that handler sets this child's animation to idle_bag.
            activeChild = children[i].name;

            while (childrenSpines[i].AnimationName != "idle_bag") yield return null;
            SetBagColliders(false);

            childrenSpines[i].SetAnimation(0, "walk_back", true);
            AudioManager.PlayAudio(6, 3);

            Lerp.Float((value) => { if (children[i]) children[i].localScale = new Vector3(value, value, 1f); }, 1.3f, 0.4f,
                movementTime * 1.5f, Lerp.LerpType.Smoothstep);

            // The return leg takes 1.5 × movementTime (3.75 s by default) while shrinking to 0.4,
            // and ends one unit below the bus; the two-argument Vector3 gives z 0.
            yield return Lerp.Vector3((val) => { if (children[i]) children[i].position = val; }, childBag,
                new Vector3(bus.position.x, bus.position.y - 1f), movementTime * 1.5f, Lerp.LerpType.Smoothstep);

            children[i].GetComponent<Renderer>().sortingOrder = 0;
            yield return new WaitForSpineAnimationComplete(childrenSpines[i].SetAnimation(0,"bye",false));
            childrenSpines[i].SetAnimation(0, "walk_back", true);
            yield return new WaitForSeconds(0.25f);

            children[i].gameObject.SetActive(false);
        }
    }

    IEnumerator BusDisappearanceRoutine()
    {
        bus.GetComponent<SpriteRenderer>().sprite = busClosedSprite;
        yield return new WaitForSeconds(1.5f);
        var startBus = bus.position;
        // The end x is half the screen width (orthographicSize × aspect) plus two sprite widths
        // beyond the start. For example, size 5, aspect 1.6 and a 3-unit-wide bus give x + 8 + 6.
        var endBus = new Vector3(bus.position.x + Camera.main.orthographicSize * Camera.main.aspect +
            bus.GetComponent<SpriteRenderer>().bounds.size.x * 2f, bus.position.y);

        AudioManager.PlayAudio(6, 4);
        var time = 0f;

        float busDuration = 2f;
        while (time < busDuration)
        {
            var t = time / busDuration;
            // Squaring t eases the motion in: at 1 s of 2, t is 0.25, so the bus accelerates away.
            t = t * t;
            bus.position = Vector3.Lerp(startBus, endBus, t);
            time += Time.deltaTime;

            yield return null;
        }

    }

    private void onDragEnd(GameObject dragObject, GameObject overlapObject)
    {
        // Drops of objects not parented under an object named Bags are ignored.
        if(dragObject.transform.parent.name == "Bags")
        {
            // A drop over nothing returns the bag. Otherwise a drop counts only when the bag's
            // name contains the target's name and that target is activeChild.
            if (overlapObject == null)
            {
                ResetPosition(dragObject.transform);
            }         
            else if(dragObject.name.Contains(overlapObject.name) && activeChild == overlapObject.name)
            {
                // Random.Range with int bounds excludes the upper bound, so this plays clip 1 or 2.
                AudioManager.PlayAudio(6, Random.Range(1, 3));
                // Hiding the bag and switching the child to idle_bag ends the wait loop in
                // GiveBagsRoutine.
                dragObject.SetActive(false);
                overlapObject.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "idle_bag", true);
            }
            else
            {
                if(overlapObject.tag == "Child")
                {
                    var spineAnim = overlapObject.GetComponent<SkeletonAnimation>();
                    // hasBag is read before refuse replaces the animation, so the child returns to
                    // whichever idle it had.
                    var hasBag = spineAnim.AnimationName == "idle_bag";
                    spineAnim.SetAnimation(0, "refuse", false).Complete += delegate (Spine.AnimationState state, int trackIndex, int loopCount)
                    {
                        // The switch is skipped if another animation replaced refuse before it
                        // completed.
                        if(spineAnim.AnimationName == "refuse")
                        spineAnim.SetAnimation(0, hasBag ? "idle_bag" : "idle", true);
                    };
                }
                ResetPosition(dragObject.transform);
            }
        }
    }

    void SetBagColliders(bool state)
    {
        // Halts every coroutine on the first DragController found, then returns all bags to their
        // start positions and enables or disables each bag's collider.
        FindObjectOfType<DragController>().StopAllCoroutines();
        for(int i =0; i < bags.Length; i++)
        {
            ResetPosition(bags[i]);
            bagColliders[i].enabled = state;
        }
    }
}
