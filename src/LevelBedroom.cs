/*
 * Runs a bedtime level in which drag results arrive through DragController events: a child dropped
 * on its own bed is placed there, and its own blanket dropped on that bed covers it, updating
 * shared Child flags. Two polling coroutines started in Start read those flags. SleepCheckRoutine
 * puts covered children to sleep while the lamp is off and wakes them when it is on. SleepTimer,
 * once all three sleep in the dark, shows dream clouds, wakes everyone, resets positions and fades
 * into the next level. Taps in Update pop a cloud, and each Child's animation cycle runs as a
 * coroutine hosted on this component.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using FentaTia;
using static FentaTia.GeekyExtensions;
using FentaTia.GeekyInput;

public class LevelBedroom : BaseLevel
{
    public Lamp lamp;
    public Image fadeTransition;
    public GameObject dreamCloudPrefab;

    /// <summary>
    /// childrenBodies, blankets and beds are read in step by index, so entry i of each belongs to
    /// the same child; children holds three slots, which SleepTimer and onDragEnd index as 0, 1 and
    /// 2.
    /// </summary>
    public GameObject[] childrenBodies;
    public GameObject[] blankets;

    public Transform[] beds;

    /// <summary>
    /// commonDreams goes into every child's pool; each animal array is appended to it in SleepTimer
    /// and matched by index, bear to child 0, giraffe to 1 and rhino to 2.
    /// </summary>
    public Sprite[] commonDreams;
    public Sprite[] bearDreams;
    public Sprite[] giraffeDreams;
    public Sprite[] rhinoDreams;

    private Child[] children;

    public float sleepTime = 10;
    /// <summary>
    /// Seconds SleepTimer waits with all clouds shown; ShowDreams also takes it as its base
    /// duration.
    /// </summary>
    public float dreamsTime = 5;

    protected override void Awake()
    {
        base.Awake();

        // Paired with the removals in OnDestroy so this level stops handling drag events once it
        // is destroyed.
        DragController.OnDragStart += onDragStart;
        DragController.OnDragEnd += onDragEnd;

        children = new Child[3];
        for (int i = 0; i < childrenBodies.Length; i++)
        {
            // The child's name is the body's name up to "Bedroom", e.g. "BearBedroom" gives
            // "Bear"; onDragEnd rebuilds "BearBedroom" and "BearBedCollider" from it, and a body
            // name without "Bedroom" makes IndexOf return -1 so Substring throws.
            children[i] = new Child(childrenBodies[i].name.Substring(0, childrenBodies[i].name.IndexOf("Bedroom")),
                                    childrenBodies[i].GetComponent<SkeletonAnimation>(),
                                    childrenBodies[i],
                                    blankets[i],
                                    beds[i]);

            // Start positions are stored per transform; ResetPosition is later called with these
            // same transforms when a drop misses and when the ending resets the room.
            basePositions.Add(children[i].body.transform, children[i].body.transform.position);
            basePositions.Add(blankets[i].transform, blankets[i].transform.position);

            // Blankets start hidden and are shown only after their child is placed in bed.
            blankets[i].SetActive(false);
        }
    }

    void Start()
    {
        // Every child starts in the repeating sleepy animation cycle.
        foreach (Child child in children)
            child.SetState("sleepy", 1);

        StartCoroutine(SleepCheckRoutine());
        StartCoroutine(SleepTimer());
    }

    void Update()
    {
        // A single tap on a cloud's collider plays its Pop trigger and hides the DreamSlide that
        // ShowDreams parented to it, then shows the slide again two seconds later.
        if (GeekyInput.TapOnce())
        {
            Collider2D touchedObj = Physics2D.OverlapPoint(GeekyInput.GetTouch(0).GetWorldPosition(Camera.main));

            if (touchedObj && touchedObj.name.UnClone() == "DreamCloud")
            {
                touchedObj.GetComponent<Animator>().SetTrigger("Pop");
				
                GameObject slide = touchedObj.gameObject.FindInAllChildren("DreamSlide");
                if (slide) slide.SetActive(false);
				
                StartCoroutine(DelayedDreamSlideAwake(2f, slide));
            }
        }
    }

    /// <summary>
    /// The slide can be destroyed during the wait, when ShowDreams ends or its cloud is removed, so
    /// it is checked before being shown again.
    /// </summary>
    IEnumerator DelayedDreamSlideAwake(float delay, GameObject slide)
    {
        yield return new WaitForSeconds(delay);
        if(slide) slide.SetActive(true);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        DragController.OnDragStart -= onDragStart;
        DragController.OnDragEnd -= onDragEnd;
    }

    /// <summary>
    /// Polls twice a second and does nothing until Child.allCovered is set by a blanket drop. With
    /// the lamp off each child not yet sleeping is marked and sent to sleep once; with it on every
    /// sleeper is woken, and WakeUp also clears isCovered.
    /// </summary>
    IEnumerator SleepCheckRoutine()
    {
        while (true)
        {
            if (Child.allCovered)
            {
                if (!lamp.isOn)
                {
                    for (int i = 0; i < children.Length; i++)
                    {
                        if (!children[i].isSleeping)
                        {
                            children[i].isSleeping = true;
                            children[i].Sleep();
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < children.Length; i++)
                    {
                        if (children[i].isSleeping) children[i].WakeUp();
                    }
                }
            }
            yield return new WaitForSeconds(0.5f);
        }
    }
    
    /// <summary>
    /// Polls once a second for all three children asleep with the lamp off, then plays the whole
    /// ending in one pass: dreams, wake-up, reset and fade.
    /// </summary>
    IEnumerator SleepTimer()
    {
        while (true)
        {
            if (children[0].isSleeping && children[1].isSleeping && children[2].isSleeping && !lamp.isOn)
            {
                // Each child's pool is commonDreams followed by its animal's sprites, e.g. 3
                // common and 2 bear sprites give child 0 a pool of 5.
                Sprite[][] dreams = new Sprite[][] {
                    commonDreams.Concat(bearDreams).ToArray(),
                    commonDreams.Concat(giraffeDreams).ToArray(),
                    commonDreams.Concat(rhinoDreams).ToArray()
                };

                GameObject[] clouds = new GameObject[3];

                // Clouds appear one after another: each waits for its LerpCloud fade-in, three
                // steps of about 0.5 s, before the next spawns, while its ShowDreams is started
                // without being awaited.
                for (int i = 0; i < clouds.Length; i++)
                {
                    GameObject cloud = dreamCloudPrefab.SpawnAndParent(children[i].bed.transform, false);

                    cloud.GetComponent<SpriteRenderer>().color = Color.white.UseWithCustomAlpha(0);
                    cloud.transform.localPosition = new Vector3(0, cloud.transform.position.y, 0);
                    clouds[i] = cloud;

                    yield return StartCoroutine(LerpCloud(cloud, 0, 1));
                    StartCoroutine(ShowDreams(cloud.transform, dreams[i], dreamsTime));
                }

                yield return new WaitForSeconds(dreamsTime);

                // Clouds fade out together, and the 1.5 s wait matches LerpCloud's three 0.5 s
                // steps before they are destroyed; destroying a cloud also ends its ShowDreams
                // loop.
                for (int i = 0; i < clouds.Length; i++)
                {
                    StartCoroutine(LerpCloud(clouds[i], 1, 0));
                }
                yield return new WaitForSeconds(1.5f);

                for (int i = 0; i < clouds.Length; i++)
                {
                    Destroy(clouds[i]);
                }

                foreach (Child child in children)
                    child.WakeUp();

                lamp.isOn = true;

                AudioManager.PlayAudio(3, 3);
                AudioManager.PlayAudio(3, 4);

                yield return new WaitForSeconds(2);

                // Blankets are hidden, their colliders re-enabled after a successful drop had
                // disabled them, and moved back to their start positions.
                foreach (GameObject blanket in blankets)
                {
                    blanket.SetActive(false);
                    blanket.GetComponent<Collider2D>().enabled = true;

                    ResetPosition(blanket.transform);
                }

                yield return new WaitForSeconds(0.5f);

                // Children are moved back one at a time, 0.8 s apart, with colliders off so they
                // no longer register hits.
                for (int i = 0; i < children.Length; i++)
                {
                    children[i].body.GetComponent<Collider2D>().enabled = false;

                    ResetPosition(children[i].body.transform);
                    yield return new WaitForSeconds(0.8f);
                }

                yield return new WaitForSeconds(1);

                // Fades the overlay from transparent to opaque black over 1.5 s, e.g. after 0.75 s
                // alpha is 0.5; the last frame can stop short of 1, so black is set explicitly
                // after the loop.
                float transitionTime = 0;
                float transitionDelay = 1.5f;
                while (transitionTime < transitionDelay)
                {
                    fadeTransition.color = Color.Lerp(Color.black.UseWithCustomAlpha(0), Color.black, transitionTime / transitionDelay);
                    transitionTime += Time.deltaTime;
                    yield return null;
                }
                fadeTransition.color = Color.black;

                buttonNextLevel.interactable = true;
                LoadNextLevel(true);
            }

            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Creates a transparent DreamSlide sprite on the cloud, drawn on the Highest layer at order
    /// 100, and cycles random dream sprites, fading each in and then out over stepDuration, so with
    /// 1 s steps each sprite takes about 2 s. It runs until totalDuration plus 2 s have passed or
    /// the cloud is destroyed; while the cloud's own sprite is null the slide is held transparent.
    /// </summary>
    IEnumerator ShowDreams(Transform appearanceSpot, Sprite[] dreams, float totalDuration, float stepDuration = 1)
    {
        float startTime = Time.time;

        GameObject slide = new GameObject("DreamSlide");
        SpriteRenderer slideSR = slide.AddComponent<SpriteRenderer>();
		slide.transform.SetParent(appearanceSpot);
        slide.transform.position = appearanceSpot.position;
        slideSR.color = slideSR.color.UseWithCustomAlpha(0);

        slideSR.sortingLayerName = "Highest";
        slideSR.sortingOrder = 100;

        while (Time.time < startTime + totalDuration + 2 && appearanceSpot)
        {
			if(appearanceSpot)
				slideSR.sprite = dreams.GetRandomValue();

            // The callbacks check the slide on every frame because a tap can hide it, and removing
            // the cloud destroys it as a child, in the middle of a fade.
            yield return Lerp.Color(clr =>
            {
                if(slide && slide.transform.parent.GetComponent<SpriteRenderer>().sprite == null)
                {
                    slideSR.color = Color.white.UseWithCustomAlpha(0);
                }
                else if (slide)
                {
                    slideSR.color = clr;
                }
                else if(!slide)
                {
                    Destroy(slide);
                }
            }, slideSR.color, Color.white, stepDuration);


            yield return Lerp.Color(clr =>
            {
                if (slide && slide.transform.parent.GetComponent<SpriteRenderer>().sprite == null)
                {
                    slideSR.color = Color.white.UseWithCustomAlpha(0);
                }
                else if (slideSR)
                {
                    slideSR.color = clr;
                }
                else if (slide)
                {
                    slideSR.color = clr;
                }
                else
                {
                    Destroy(slide);
                }
            
            }, slideSR.color, Color.white.UseWithCustomAlpha(0), stepDuration);

            if (slide && slide.transform.parent.GetComponent<SpriteRenderer>().sprite == null)
            {
                slideSR.color = Color.white.UseWithCustomAlpha(0);
            }

            yield return null;
        }

        // If the cloud still exists when time runs out, the slide is removed here; otherwise it
        // went with the destroyed cloud.
        if (appearanceSpot)
        {
            if (slide.transform.parent.GetComponent<SpriteRenderer>().sprite == null)
            {
                slideSR.color = Color.white.UseWithCustomAlpha(0);
            }
            Destroy(slide);
        }
    }

    /// <summary>
    /// Fades the cloud's child "1", then child "2", then the cloud itself, one after another, each
    /// over approxStepDuration. A fade-out turns the collider off first and a fade-in turns it on
    /// last, so a cloud only answers taps while fully shown.
    /// </summary>
    IEnumerator LerpCloud(GameObject cloud, float alphaStart, float alphaEnd, float approxStepDuration = 0.5f)
    {
        if (alphaEnd == 0 && cloud)
            cloud.GetComponent<Collider2D>().enabled = false;

        yield return Lerp.Color(clr =>
        {
            if (cloud)
                cloud.FindInAllChildren("1").GetComponent<SpriteRenderer>().color = clr;
        }, Color.white.UseWithCustomAlpha(alphaStart), Color.white.UseWithCustomAlpha(alphaEnd), approxStepDuration);

        yield return Lerp.Color(clr =>
        {
            if (cloud)
                cloud.FindInAllChildren("2").GetComponent<SpriteRenderer>().color = clr;
        }, Color.white.UseWithCustomAlpha(alphaStart), Color.white.UseWithCustomAlpha(alphaEnd), approxStepDuration);

        yield return Lerp.Color(clr =>
        {
            if(cloud)
                cloud.GetComponent<SpriteRenderer>().color = clr;
        }, Color.white.UseWithCustomAlpha(alphaStart), Color.white.UseWithCustomAlpha(alphaEnd), approxStepDuration);

        if (alphaEnd == 1 && cloud)
            cloud.GetComponent<Collider2D>().enabled = true;
    }

    /// <summary>
    /// Holds one child's flags and animation; it is not a component, so its coroutines run on the
    /// scene's LevelBedroom found with FindObjectOfType.
    /// </summary>
    private class Child
    {
        public string name;
        public bool inBed;
        public bool isCovered;
        public bool isSleeping;

        public SkeletonAnimation spineAnim;
        public GameObject body;
        public GameObject blanket;
        public Transform bed;

        private Coroutine stateRoutine;
        private Spine.AnimationState.CompleteDelegate onAnimComplete;

        public Child(string name, SkeletonAnimation spineAnim, GameObject body, GameObject blanket, Transform bed)
        {
            this.name = name;
            this.spineAnim = spineAnim;
            this.body = body;
            this.blanket = blanket;
            this.bed = bed;

            inBed = isCovered = isSleeping = false;
        }

        /// <summary>
        /// Static, so one value is shared by every Child; onDragEnd recomputes it on each covering
        /// drop and SleepCheckRoutine reads it.
        /// </summary>
        public static bool allCovered = false;

        /// <summary>
        /// Loops animationName on track 0 and, once the completion callback reports a count above
        /// loopCount, switches to looping idle; with loopCount 4 the cold animation goes idle when
        /// the count passes 4.
        /// </summary>
        public void PlayAnimationAndIdle(string animationName, int loopCount = 1)
        {
            onAnimComplete = (state, trackIndex, lCount) =>
            {
                if (lCount > loopCount)
                {
                    spineAnim.state.SetAnimation(0, animationName, true).Complete -= onAnimComplete;
                    spineAnim.state.SetAnimation(0, "idle", true);
                    spineAnim.skeleton.SetToSetupPose();
                }
            };
            spineAnim.state.SetAnimation(0, animationName, true).Complete += onAnimComplete;

            if(animationName == "cold")
                AudioManager.PlayAudio(3, 0);
        }

        /// <summary>
        /// Stops the previous cycle if there is one, then always starts a new one: the start line
        /// is outside the if, whatever the indentation suggests.
        /// </summary>
        public void SetState(string stateName, int loopCount = 1)
        {
            if(stateRoutine != null)
            
                Object.FindObjectOfType<LevelBedroom>().StopCoroutine(stateRoutine);           
                stateRoutine = Object.FindObjectOfType<LevelBedroom>().StartCoroutine(StateRoutine(stateName, loopCount));

            spineAnim.skeleton.SetToSetupPose();
        }

        /// <summary>
        /// Replays the state animation, then waits Random.Range(4, 8) seconds, which with int
        /// arguments is 4 to 7 whole seconds; until the skeleton is valid it retries every frame.
        /// </summary>
        public IEnumerator StateRoutine(string state, int loopCount = 1)
        {
            while (true)
            {
                if (spineAnim.valid)
                {
                    PlayAnimationAndIdle(state, loopCount);
                    yield return new WaitForSeconds(Random.Range(4, 8));
                }
                yield return null;
            }
        }

        /// <summary>
        /// Stops the state cycle so it cannot restart the awake animation, plays sleep once, and on
        /// its completion loops sleep2 with a sound; SleepCheckRoutine sets isSleeping before
        /// calling this.
        /// </summary>
        public void Sleep()
        {
            Object.FindObjectOfType<LevelBedroom>().StopCoroutine(stateRoutine);

            onAnimComplete = (state, trackIndex, lCount) =>
            {
                spineAnim.state.SetAnimation(0, "sleep2", true);
                AudioManager.PlayAudio(3, 6);
            };
            spineAnim.state.SetAnimation(0, "sleep", false).Complete += onAnimComplete;
            spineAnim.skeleton.SetToSetupPose();

            AudioManager.PlayAudio(3, 5);
        }

        /// <summary>
        /// Clears isSleeping and isCovered, empties track 0 and restarts the sleepy cycle, so a
        /// child is counted as covered again only after another blanket drop.
        /// </summary>
        public void WakeUp()
        {
            isSleeping = isCovered = false;

            spineAnim.state.ClearTrack(0);
            SetState("sleepy", 1);
        }
    }

    void onDragStart(GameObject dragObject)
    {
        if (dragObject.name.Contains("Blanket"))
        {
            AudioManager.PlayAudio(3, 2);
        }
    }

    /// <summary>
    /// Handles every drop: a child on its own bed collider is placed in bed, its own blanket on
    /// that bed covers it, and every other drop, including one with no overlap, sends the dragged
    /// object back to its start position.
    /// </summary>
    void onDragEnd(GameObject dragObject, GameObject overlapObject)
    {
        Child child = null;

        if (dragObject && overlapObject)
        {
            if (dragObject.tag == "Child")
            {
                foreach (Child ch in children)
                {
                    if (dragObject.name == ch.name + "Bedroom")
                    {
                        child = ch;
                    }
                }
    
                // Matching is by name only, e.g. "BearBedroom" is accepted only on
                // "BearBedCollider".
                if (dragObject.name == child.name + "Bedroom" && overlapObject.name == child.name + "BedCollider")
                {
                    // Per-animal height on the bed: Bear and Rhino sit 0.2 above the collider's
                    // centre, Giraffe 0.15 below, e.g. a collider at y 1.0 puts the giraffe at
                    // 0.85.
                    float offsetY = child.name == "Bear" ? 0.2f : child.name == "Giraffe" ? -0.15f : child.name == "Rhino" ? 0.2f : 0f;
                    dragObject.transform.position = new Vector3(overlapObject.transform.position.x, overlapObject.transform.position.y + offsetY, dragObject.transform.position.z);
                    dragObject.GetComponent<Collider2D>().enabled = false;

                    child.inBed = true;
                    child.SetState("cold", 4);

                    if (child.inBed)
                    {
                        child.blanket.SetActive(true);
                    }
                }
                else
                {
                    ResetPosition(dragObject.transform);
                }
            }
            else if (overlapObject.name.Contains("Bed") && dragObject.name.Contains("Blanket"))
            {
                // The child is found by the bed's name containing the child's name, and the drop
                // counts only if the blanket is that child's own.
                foreach (Child ch in children)
                {
                    if (overlapObject.name.Contains(ch.name))
                    {
                        child = ch;
                    }
                }

                if (overlapObject.name == child.name + "BedCollider" && 
                    child.blanket.name == dragObject.name)
                {
                    float offsetY = 0.5f;
                    dragObject.transform.position = new Vector3(overlapObject.transform.position.x, overlapObject.transform.position.y - offsetY, dragObject.transform.position.z);
                    dragObject.GetComponent<Collider2D>().enabled = false;

                    child.isCovered = true;
                    child.SetState("sleepy", 1);

                    AudioManager.PlayAudio(3, 1);

                    // allCovered is recomputed on each successful blanket drop, and the lamp is
                    // enabled once all three are covered.
                    if (children[0].isCovered && children[1].isCovered && children[2].isCovered)
                    {
                        Child.allCovered = true;
                        lamp.isEnabled = true;
                    }
                    else
                    {
                        Child.allCovered = false;
                    }
                }
                else
                {
                    ResetPosition(dragObject.transform);
                }
            }
            else
            {
                ResetPosition(dragObject.transform);
            }
        }
        else
        {
            ResetPosition(dragObject.transform);
        }
    }
}
