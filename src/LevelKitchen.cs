/*
 * Runs the kitchen scene in two phases tracked by levelState. First the player drags each animal's
 * bib onto it; then plates and a honey pot appear, and each animal must be fed accepted foods up
 * to its stomach limit and then given its glass of milk. The nested Child class keeps per-animal
 * bib, hunger and thirst flags, plays the Spine reactions, and raises static events. The level
 * uses those events to swap the plate for the milk glass and to start sleepy fidgets. LevelRoutine
 * polls the flags to advance phases, and once no animal is hungry or thirsty it fades to black and
 * loads the next level.
 */
using System.Collections;
using UnityEngine;
using Spine;
using System.Linq;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine.UI;
using FentaTia;
using static FentaTia.GeekyExtensions;

public class LevelKitchen : BaseLevel
{
    /// <summary>
    /// One instance per animal. Its events are static, so a subscriber hears every Child and
    /// receives the instance as the argument.
    /// </summary>
    private class Child
    {
        public bool hasBib = false;
        /// <summary>
        /// A child starts hungry and becomes thirsty once foodAteAmount reaches stomachLimit. It
        /// ends with both flags false after its milk clip finishes.
        /// </summary>
        public bool isHungry = true;
        public bool isThirsty = false;
        public string name;
        public string bibName;

        public SkeletonAnimation spineAnim;

        public GameObject body;
        public GameObject plate;
        public GameObject milk;

        public string[] acceptableFoodNames;

        public delegate void ChildEventHandler(Child c);
        public delegate void ChildAteEventHandler(Child c,string foodName);

        public static event ChildEventHandler OnAteAllFood;
        public static event ChildEventHandler OnDrankMilk;
        public static event ChildEventHandler OnFullyLoaded;
        public static event ChildAteEventHandler OnAteFood;

        /// <summary>
        /// Per-food counts keyed by each acceptable name and zeroed in the constructor; the level
        /// reads them to hide the honey pot. foodAteAmount is the total across all foods.
        /// </summary>
        public Dictionary<string, int> stomach;
        public int stomachLimit;
        private int foodAteAmount;
        private string childState;
        private Coroutine stateRoutine;

        public Child(string name, SkeletonAnimation spineAnim, GameObject body, string bibName, string[] acceptableFood, int stomachLimit, GameObject plate, GameObject milk)
        {
            this.name = name;
            this.bibName = bibName;
            this.spineAnim = spineAnim;
            this.body = body;
            this.plate = plate;
            this.milk = milk;

            this.acceptableFoodNames = acceptableFood;
            this.stomachLimit = stomachLimit;

            // A name repeated in acceptableFood would make Dictionary.Add throw.
            stomach = new Dictionary<string, int>(acceptableFoodNames.Length);
            foreach (var food in acceptableFoodNames) stomach.Add(food, 0);
        }

        /// <summary>
        /// Returns true only while the child is hungry and only for a name in acceptableFoodNames.
        /// A thirsty child returns false for everything, including Milk, which is handled by Drink.
        /// </summary>
        public bool Eat(string foodName)
        {
            if (!isHungry && !isThirsty) return false;

            if (isHungry)
            {
                for (int i = 0; i < acceptableFoodNames.Length; i++)
                {
                    if (acceptableFoodNames[i] == foodName)
                    {
                        stomach[foodName]++;
                        foodAteAmount++;
                        PlaySwitchbackAnimation("chew2");
                        AudioManager.PlayAudio(2, 4);

                        if (OnAteFood != null)
                            OnAteFood(this, foodName);

                        // Example: Bear has limit 3, so its third accepted item, such as berries,
                        // HoneySpoon, HoneySpoon, flips it from hungry to thirsty.
                        if (foodAteAmount >= stomachLimit)
                        {
                            isHungry = false;
                            isThirsty = true;
                            // OnAteAllFood waits for the chew2 clip started above to complete, and
                            // the handler removes itself from that entry so it fires once.
                            Spine.AnimationState.CompleteDelegate onAnimComplete = null;
                            onAnimComplete = delegate (Spine.AnimationState state, int trackIndex, int loopCount)
                            {
                                if (OnAteAllFood != null)
                                    OnAteAllFood(this);

                                if (!isThirsty && !isHungry && OnFullyLoaded != null)
                                {
                                    OnFullyLoaded(this);
                                }


                                spineAnim.state.GetCurrent(0).Complete -= onAnimComplete;
                            };
                            spineAnim.state.GetCurrent(0).Complete += onAnimComplete;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        public bool Drink(string drinkName)
        {
            if (drinkName != "Milk") return false;

            if (isThirsty)
            {
                // Moves the glass to a fixed local offset per animal name (zero for any other
                // name), then disables its collider.
                milk.transform.localPosition = name == "Bear" ? new Vector3(0f, -0.38f, -4f) : name == "Giraffe" ? new Vector3(0.38f, -0.19f, -4f) :
                    name == "Rhino" ? new Vector3(-0.33f, -0.47f, -4f) : Vector3.zero;
                milk.GetComponent<Collider2D>().enabled = false;
                milk.GetComponent<Animator>().SetTrigger("drink");
                AudioManager.PlayAudio(2, 5);
                PlaySwitchbackAnimation("drink");

                // Child is not a MonoBehaviour, so the coroutine runs on the first BaseLevel
                // found.
                FindObjectOfType<BaseLevel>().StartCoroutine(DrinkingRoutine());
                return true;
            }

            return false;
        }

        IEnumerator DrinkingRoutine()
        {
            var milkAnim = milk.GetComponent<Animator>();
            // Yields until the glass animator has left Idle, finished any transition, and played
            // its current state through once (normalizedTime 1).
            while (milkAnim.GetCurrentAnimatorClipInfo(0)[0].clip.name == "Idle" || milkAnim.IsInTransition(0) ||
                milkAnim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) yield return null;

            isThirsty = false;

            if (OnDrankMilk != null)
                OnDrankMilk(this);

            // isHungry is already false here, because thirst is only set after the stomach limit
            // is reached, so finishing the milk completes the child.
            if (!isThirsty && !isHungry && OnFullyLoaded != null)
                OnFullyLoaded(this);
        }

        /// <summary>
        /// Plays a one-shot clip on track 0. When it completes, the track returns to looping
        /// idle_bib (idle without a bib) and the skeleton is reset to its setup pose.
        /// </summary>
        public void PlaySwitchbackAnimation(string animationName)
        {
            Spine.AnimationState.CompleteDelegate onAnimComplete = null;
            onAnimComplete = delegate (Spine.AnimationState state, int trackIndex, int loopCount)
            {
                spineAnim.state.SetAnimation(0, animationName, false).Complete -= onAnimComplete;
                spineAnim.state.SetAnimation(0, hasBib ? "idle_bib" : "idle", true);
                spineAnim.skeleton.SetToSetupPose();
            };
            spineAnim.state.SetAnimation(0, animationName, false).Complete += onAnimComplete;

            // Random.Range with int bounds excludes the upper bound, so sleepy always plays clip
            // 6.
            if (animationName == "sleepy") AudioManager.PlayAudio(2, Random.Range(6, 7));
            else if (animationName == "waiting") AudioManager.PlayAudio(2, 2);
        }

        /// <summary>
        /// Keeps one fidget routine per child by stopping the previous one before starting the new
        /// state.
        /// </summary>
        public void SetState(string stateName)
        {
            if (stateRoutine != null) FindObjectOfType<LevelKitchen>().StopCoroutine(stateRoutine);
            stateRoutine = FindObjectOfType<LevelKitchen>().StartCoroutine(StateRoutine(stateName));
        }

        public IEnumerator StateRoutine(string state)
        {
            while (true)
            {
                // Int bounds give a wait of 4 to 7 seconds. The fidget plays only while the child
                // rests in idle_bib, so it never interrupts chewing, drinking or another clip.
                yield return new WaitForSeconds(Random.Range(4, 8));
                if (spineAnim.AnimationName == "idle_bib") PlaySwitchbackAnimation(state);
            }
        }

        public override string ToString()
        {
            return name;
        }
    }

    public SkeletonAnimation bearAnim;
    public SkeletonAnimation giraffeAnim;
    public SkeletonAnimation rhinoAnim;

    public GameObject honeyPot;
    
    public Transform[] bibs;

    public GameObject[] foodPlates;
	public GameObject[] milkGlasses;

    /// <summary>
    /// 1 while bibs are handed out and 2 once food is on the table; the drag handlers branch on it.
    /// </summary>
    private int levelState;

    public Sprite fingerHintSprite;
    /// <summary>
    /// Created in Start and destroyed by the first drag.
    /// </summary>
    private FingerHint fingerHint;

    /// <summary>
    /// Replaced in InitLevelStuff. The order Bear, Giraffe, Rhino matches the indices of
    /// foodPlates, milkGlasses and the bibs used by the hint.
    /// </summary>
    private Child[] children = new Child[3];
    public Image fadeTransition;
    public Progressbar progressbar;

    protected override void Awake()
    {
        base.Awake();
        DragController.OnDragEnd += onDragEnd;
        DragController.OnDragOverlap += onDragOverlap;
        DragController.OnOverlapEnd += onDragOverlapEnd;
        DragController.OnDragStart += onDragStart;

        Child.OnAteAllFood += onAteAllFood;
        Child.OnDrankMilk += onDrankMilk;
        Child.OnFullyLoaded += onFullyLoaded;

        // Children are built in Awake so that Start can read them for the finger hint.
        InitLevelStuff();
    }

    private void Start()
    {
        StartCoroutine(LevelRoutine());
        fingerHint = CreateFingerHint();
    }

    FingerHint CreateFingerHint()
    {
        // The hint runs from the third bib to a point 0.85 units above the third child's body.
        var body = children[2].body.transform.position;
        var bib = bibs[2].position;
        var head = new Vector3(body.x, body.y + .85f, body.z);
        return new FingerHint(fingerHintSprite, bib, head, 1f, 0.25f, true);
    }

    private void InitLevelStuff()
    {
        children = new Child[]
        {
            new Child ("Bear", bearAnim, bearAnim.gameObject, "m_bib", new string[] {"berries", "HoneySpoon"}, 3, foodPlates[0],
                        milkGlasses[0]),
            new Child("Giraffe", giraffeAnim, giraffeAnim.gameObject, "g_bib", new string[] { "leaves", "carrot"}, 2,  foodPlates[1],
                        milkGlasses[1]),
            new Child("Rhino", rhinoAnim, rhinoAnim.gameObject, "n_bib", new string[] {"grass", "beet"}, 2,  foodPlates[2],
                        milkGlasses[2])
        };


        for (int i = 0; i < bibs.Length; i++)
        {
            basePositions.Add(bibs[i], bibs[i].position);
        }

        // Records every transform under each plate, the plate included. This must happen before
        // the plates are deactivated below, because GetComponentsInChildren without
        // includeInactive skips inactive objects.
        foreach (var plate in foodPlates)
        {
            var foods = plate.transform.GetComponentsInChildren<Transform>();
            foreach (var food in foods)
            {
                basePositions.Add(food, food.position);
            }
        }

        foreach (var milk in milkGlasses)
        {
            basePositions.Add(milk.transform, milk.transform.position);
        }

        // Plates, milk glasses and the honey pot stay hidden until their phase begins.
        foreach (var plate in foodPlates)
            plate.SetActive(false);
        foreach (var milk in milkGlasses)
            milk.SetActive(false);

        honeyPot.SetActive(false);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        DragController.OnDragEnd -= onDragEnd;
        DragController.OnDragOverlap -= onDragOverlap;
        DragController.OnOverlapEnd -= onDragOverlapEnd;
        DragController.OnDragStart -= onDragStart;

        // Child's events are static and outlive this scene, so the handlers must be removed here.
        Child.OnAteAllFood -= onAteAllFood;
        Child.OnDrankMilk -= onDrankMilk;
        Child.OnFullyLoaded -= onFullyLoaded;
    }

    private IEnumerator LevelRoutine()
    {
        levelState = 1;

        // Children are checked in order, but the loop moves on only after each has its bib, so it
        // waits for all three whatever order the player uses.
        foreach (var c in children)
        {
            while (c.hasBib == false)
                yield return null;
        }

        levelState = 2;
        foreach (var plate in foodPlates)
            plate.SetActive(true);
        honeyPot.SetActive(true);

        // Each child plays waiting every few seconds until onFullyLoaded switches it to sleepy.
        foreach (var c in children)
            c.SetState("waiting");

        foreach (var child in children)
        {
            while (child.isHungry || child.isThirsty) yield return null;
        }

        yield return new WaitForSeconds(4f);
        // After a 4 s pause, the overlay colour moves toward opaque black over 1.5 s. The
        // assignment after the loop sets the exact end colour, which the last frame can fall short
        // of.
        var transitionTime = 0f;
        var transitionDelay = 1.5f;
        while (transitionTime < transitionDelay)
        {
            fadeTransition.color = Color.Lerp(Color.black.UseWithCustomAlpha(0f), Color.black, transitionTime / transitionDelay);
            transitionTime += Time.deltaTime;
            yield return null;
        }
        fadeTransition.color = Color.black;
        LoadNextLevel();
    }


    private void onDragStart(GameObject dragObject)
    {
        if(fingerHint != null)
        {
            // The first drag of any object removes the hint for good.
            Destroy(fingerHint.gameObject);
            fingerHint = null;
        }
    }

    private void onDragOverlapEnd(GameObject dragObject, GameObject overlapObject)
    {
        if (levelState == 2)
        {
            if (overlapObject.tag == "Child")
            {
                var anim = overlapObject.GetComponent<SkeletonAnimation>();
                // chew is the hover preview set in onDragOverlap, so leaving the child cancels it;
                // chew2 and drink are left to finish.
                if (anim.AnimationName == "chew")
                {
                    anim.skeleton.SetToSetupPose();
                    anim.state.SetAnimation(0, "idle_bib", true);
                }
            }
        }
    }

    private void onDragOverlap(GameObject dragObject, GameObject overlapObject)
    {
        if (levelState == 2)
        {
            if (overlapObject.tag == "Child")
            {
                Child child = null;
                foreach (var c in children)
                {
                    // A child is matched by its body GameObject's name against the overlapped
                    // object's name.
                    if (c.body.name == overlapObject.name) child = c;
                }

                if (child.isHungry || child.isThirsty)
                {
                    // No preview starts over an eating or drinking clip, so those play to the end.
                    if (child.spineAnim.AnimationName != "chew" && child.spineAnim.AnimationName != "chew2" && child.spineAnim.AnimationName != "drink")
                    {
                        child.acceptableFoodNames.ToList().ForEach(item =>
                        {
                            // A matching food, or milk for a thirsty child, starts a looping chew
                            // as a preview while the item hovers.
                            if (item == dragObject.name || (dragObject.name == "Milk" && child.isThirsty))
                            {
                                child.spineAnim.skeleton.SetToSetupPose();
                                child.spineAnim.state.SetAnimation(0, "chew", true);
                            }
                        });

                    }

                }
            }
        }
    }

    private void onDragEnd(GameObject dragObject, GameObject overlapObject)
    {
        // Every dropped object with a recorded start is snapped back first; accepted items are
        // then hidden.
        if (basePositions.ContainsKey(dragObject.transform))
            ResetPosition(dragObject.transform);

        if (overlapObject != null)
        {
            if (overlapObject.tag == "Child")
            {
                Child child = null;
                foreach (var c in children)
                {
                    if (c.body.name == overlapObject.name) child = c;
                }

                if (levelState == 1)
                {
                    // A bib counts only when its name is this child's bibName and the child has
                    // none yet; for example, m_bib on Bear.
                    if (child.bibName == dragObject.name && child.name == overlapObject.name && child.hasBib == false)
                    {
                        progressbar.IncreaseProgress(1, overlapObject.transform.position);

                        child.hasBib = true;
                        child.spineAnim.state.SetAnimation(0, "idle_bib", true);

                        // Random.Range(0, 1) with int bounds always returns 0.
                        AudioManager.PlayAudio(2, Random.Range(0, 1));
                        child.spineAnim.skeleton.SetToSetupPose();
                        dragObject.SetActive(false);
                    }
                    else
                    {
                        // refuse plays on track 1 over the running track 0 animation, and the
                        // handler detaches itself on completion.
                        Spine.AnimationState.CompleteDelegate onRefuseComplete = null;
                        onRefuseComplete = delegate (Spine.AnimationState state, int trackIndex, int loopCount)
                        {
                            child.spineAnim.state.GetCurrent(1).Complete -= onRefuseComplete;
                        };
                        child.spineAnim.state.SetAnimation(1, "refuse", false).Complete += onRefuseComplete;
                        AudioManager.PlayAudio(2, 3);
                        ResetPosition(dragObject.transform);
                    }
                }
                else if (levelState == 2)
                {
                    // Eat has already updated stomach when the honey check runs, so Bear's pot
                    // hides after the second HoneySpoon.
                    if (child.Eat(dragObject.name) && dragObject.name != "Milk")
                    {
                        if (child.name == "Bear" && child.stomach["HoneySpoon"] >= 2)
                            honeyPot.SetActive(false);

                        dragObject.SetActive(false);
						progressbar.IncreaseProgress(1, overlapObject.transform.position);
                    }
                    else if (dragObject.name == "Milk" && child.name == overlapObject.name && child.body.transform.parent == dragObject.transform.parent)
                    {
						// Milk counts only when the glass shares a parent with this child's body,
						// so each glass serves one child.
						progressbar.IncreaseProgress(1, overlapObject.transform.position);
                        child.Drink(dragObject.name);
                    }
                    else
                    {
                        Spine.AnimationState.CompleteDelegate onRefuseComplete = null;
                        onRefuseComplete = delegate (Spine.AnimationState state, int trackIndex, int loopCount)
                        {
                            child.spineAnim.state.GetCurrent(1).Complete -= onRefuseComplete;
                        };
                        child.spineAnim.state.SetAnimation(1, "refuse", false).Complete += onRefuseComplete;
                        AudioManager.PlayAudio(2, 3);
                        ResetPosition(dragObject.transform);
                    }
                }
            }
        }
    }

    private void onAteAllFood(Child c)
    {
        // Eat has already set isThirsty. This handler reveals the glass and removes the plate.
        c.isThirsty = true;
        c.milk.SetActive(true);
        c.plate.SetActive(false);
    }

    private void onDrankMilk(Child c)
    {
        c.milk.SetActive(false);
    }

    private void onFullyLoaded(Child c)
    {
        // A fully fed child switches from waiting to sleepy fidgets.
        c.SetState("sleepy");
    }
}
