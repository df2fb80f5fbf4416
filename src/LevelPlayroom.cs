/*
 * Runs a playroom level where tapping a toy first resets every character and toy through
 * ResetAllStates, then starts that toy's coroutine or Spine sequence. These sequences play music
 * and make the bear, giraffe and rhino laugh, jump rope, draw or blow bubbles. Tapping an idle
 * character plays a random tap animation. Every tap also checks the live bubble particles for one
 * to pop. Spine events named "start_bubble" and "end_bubble" from the characters start and stop
 * the bubble emitters kept in bubbleParticleSystems. Shared fields (carSpine, the jump-rope
 * instances, airplaneRoutine) carry spawned objects and running routines between the start methods
 * and ResetAllStates, which destroys or stops them. The progress bar rises when the tapped toy
 * differs from the last one, and reaching its maximum calls OnMaxProgressEnableNextLevel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FentaTia;
using FentaTia.GeekyInput;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Event = Spine.Event;
using static AudioManager;

public class LevelPlayroom : BaseLevel
{
    public GameObject bear, giraffe, rhino;
    public GameObject airplane, car;

    //spine for the additional separate parts
    public GameObject carSpinePrefab, bearJumpRopePrefab, giraffeJumpRopePrefab, rhinoJumpRopePrefab,
        bubblesEmitterPrefab;

    public GameObject robot, skippingRope, drawingSet, bubbleSet;
    public Transform bearEmitterSpot, giraffeEmitterSpot, rhinoEmitterSpot;
    /// <summary>
    /// The lengths of these clips set how long the airplane, car and robot coroutines run.
    /// </summary>
    public AnimationClip robotWalkAnimation, airplaneAnimation, carAnimation;
    public SkeletonAnimation bearAnim, giraffeAnim, rhinoAnim;
    public Progressbar progressbar;

    private GameObject carSpine;
    private GameObject bearJumpRope, giraffeJumpRope, rhinoJumpRope;
    /// <summary>
    /// Slots 0, 1 and 2 belong to bear ('m'), giraffe ('g') and rhino ('n'), matching childPrefixes
    /// in bubblesEmitting. Each slot is spawned on its first "start_bubble" event and reused after
    /// that.
    /// </summary>
    private GameObject[] bubbleParticleSystems = new GameObject[3];
    private string lastUsedToy = string.Empty;
    private Coroutine airplaneRoutine;

    private void Start()
    {
        // Spine raises these events for event keys in the characters' animations. bubblesEmitting
        // only acts on the two bubble event names.
        bearAnim.state.Event += bubblesEmitting;
        giraffeAnim.state.Event += bubblesEmitting;
        rhinoAnim.state.Event += bubblesEmitting;
        progressbar.OnProgressMax += OnMaxProgressEnableNextLevel;
    }

    private void Update()
    {
        if (GeekyInput.TapOnce()) // have to drop single tap for no target cases
        {
            GameObject clickedObject = GetPlayerClickAt();
            // The bubble check runs on every tap, before the early return, so a tap on empty space
            // can still pop a bubble.
            BubblesPopCheck(GeekyInput.GetTouch(0).GetWorldPosition(Camera.main));

            if (!clickedObject)
            {
                return;
            }

            if (clickedObject.tag == "Child")
            {
                PlayChildTaunt();
            }
            else
            {
                // Any collider-hit object that is not tagged "Child" resets everything, even when
                // it matches none of the toys below.
                ResetAllStates();

                if (clickedObject.name == airplane.name) //[AIRPLANE]
                {
                    IncreaseProgressBar(airplane);
                    // A second tap mid-flight leaves the Fly state on, so the old flight is stopped.
                    if (airplaneRoutine != null)
                        StopCoroutine(airplaneRoutine);
                    airplaneRoutine = StartCoroutine(AirplaneFly());
                }
                else if (clickedObject.name == car.name) //[CAR]
                {
                    IncreaseProgressBar(car);
                    StartCoroutine(CarMove());
                }
                else if (clickedObject.name == robot.name) //[ROBOT]
                {
                    IncreaseProgressBar(robot);
                    StartCoroutine(RobotWalk());
                }
                else if (clickedObject.name == skippingRope.name) //[SKIPPING ROPE]
                {
                    IncreaseProgressBar(skippingRope);
                    StartCoroutine(JumpRope(jumpCycles: 3));
                }
                else if (clickedObject.name == drawingSet.name) //[DRAWING]
                {
                    IncreaseProgressBar(drawingSet);
                    DrawPictures();
                }
                else if (clickedObject.name == bubbleSet.name) //[BUBBLES]
                {
                    IncreaseProgressBar(bubbleSet);
                    MakeBubbles(loopAmount: 2);
                }
            }
        }
    }

    //=================================
    private void PlayChildTaunt()
    {
        // The collider is queried again at the same touch point. The prefix comes from the current
        // track-0 animation: "m_" gives 'm', "g_" gives 'g', and anything else gives 'n'.
        SkeletonAnimation childSpine = GetPlayerClickAt().GetComponent<SkeletonAnimation>();
        char prefix = childSpine.state.GetCurrent(0).Animation.Name.Contains("m_") ? 'm' :
            childSpine.state.GetCurrent(0).Animation.Name.Contains("g_") ? 'g' : 'n';

        // Only a character playing an idle animation taunts. Taps during any other animation are
        // ignored.
        bool canTaunt = childSpine.AnimationName.Contains("_idle");
        if (canTaunt)
        {
            Spine.AnimationState.CompleteDelegate onAnimComplete = null;
            onAnimComplete = delegate(Spine.AnimationState state, int trackIndex, int loopCount)
            {
                childSpine.state.GetCurrent(0).Complete -= onAnimComplete;
                childSpine.SetAnimation(0, $"{prefix}_idle", true);
                childSpine.GetComponent<Renderer>().sortingOrder = 1;
            };

            // While the airplane Animator's current clip is "Idle", the character is drawn at
            // sorting order 100. The completion handler sets it back to 1.
            if (airplane.GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.name == "Idle")
            {
                childSpine.GetComponent<Renderer>().sortingOrder = 100;
            }

            string tapAnim = Random.Range(0f, 1f) > 0.5f ? "tap_1" : "tap_2";
            int audioIndex = 0;
            if (tapAnim == "tap_2")
            {
                audioIndex = Random.Range(15, 16);
            }
            else
            {
                // With "tap_1", the sound depends on the character: bear 12, giraffe 13, rhino 14.
                audioIndex = prefix == 'm' ? 12 : prefix == 'g' ? 13 : 14;
            }

            childSpine.SetAnimation(0, tapAnim, false).Complete += onAnimComplete;
            AudioManager.PlayAudio(AudioChannel.Remix, audioIndex, false, true);
        }
    }

    /// <summary>
    /// Reads each emitter's live particles and picks the last one whose centre lies within its
    /// current size plus 0.15 world units of the tap. For example, a particle of size 0.5 counts as
    /// hit by a tap 0.6 away. Only that one particle is popped, and the method then returns. A null
    /// slot ends the scan.
    /// </summary>
    private void BubblesPopCheck(Vector2 clickedPos)
    {
        foreach (GameObject ps in bubbleParticleSystems)
        {
            if (!ps)
            {
                return;
            }

            ParticleSystem particleSystem = ps.GetComponent<ParticleSystem>();
            if (ps && particleSystem)
            {
                ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleSystem.particleCount];
                int count = particleSystem.GetParticles(particles);
                if (!ps || count == 0)
                {
                    continue;
                }

                int clickedIndex = -1;
                for (int i = 0; i < count; i++)
                {
                    if (Vector2.Distance(particles[i].position, clickedPos) <=
                        particles[i].GetCurrentSize(particleSystem) + 0.15f)
                    {
                        clickedIndex = i;
                    }
                }

                if (clickedIndex >= 0)
                {
                    // The edited array is written back with lifetime 0, so the particle system
                    // removes that particle. Random.Range(9, 11) picks pop sound 9 or 10.
                    particles[clickedIndex].lifetime = 0;
                    particleSystem.SetParticles(particles, count);
                    AudioManager.PlayAudio(AudioChannel.Remix, Random.Range(9, 11), false, true);
                    return;
                }
            }
        }
    }

    private void bubblesEmitting(Spine.AnimationState state, int trackIndex, Event e)
    {
        // The sender is found from its current animation name. For example, "g_bubble" gives 'g',
        // which selects the giraffe emitter spot and slot 1.
        char prefix = state.GetCurrent(0).Animation.Name.Contains("m_") ? 'm' :
            state.GetCurrent(0).Animation.Name.Contains("g_") ? 'g' : 'n';
        char[] childPrefixes = new char[] {'m', 'g', 'n'};
        Transform emitterSpot = prefix == 'm' ? bearEmitterSpot :
            prefix == 'g' ? giraffeEmitterSpot : rhinoEmitterSpot;

        for (int i = 0; i < childPrefixes.Length; i++)
        {
            // "start_bubble" affects only the sender's slot: it spawns the emitter at that
            // character's spot if it is missing, then plays it.
            if (e.Data.Name == "start_bubble")
            {
                if (prefix == childPrefixes[i])
                {
                    if (!bubbleParticleSystems[i]) //not spawned, not playing
                    {
                        bubbleParticleSystems[i] =
                            (GameObject) bubblesEmitterPrefab.Spawn(emitterSpot.position, Quaternion.identity);
                    }

                    bubbleParticleSystems[i].GetComponent<ParticleSystem>().Play();
                }
            }
            else if (e.Data.Name == "end_bubble")
            {
                // "end_bubble" stops the particle system in every slot, whichever character sent
                // it.
                bubbleParticleSystems[i].GetComponent<ParticleSystem>().Stop();
            }
        }
    }

    /// <summary>
    /// Returns the object of a collider at the first touch's world position, or null when no
    /// collider is there.
    /// </summary>
    private GameObject GetPlayerClickAt()
    {
        Collider2D collider =
            Physics2D.OverlapPoint(GeekyInput.GetTouch(0).GetWorldPosition(Camera.main));

        if (collider) return collider.gameObject;

        return null;
    }

    /// <summary>
    /// Returns the scene to its resting state before any toy starts. Characters go to setup pose
    /// and their looping idles, toys are shown, emitters are stopped but kept for reuse, and the
    /// spawned car and jump ropes are destroyed. The robot and airplane Animators are also
    /// triggered back to Idle.
    /// </summary>
    private void ResetAllStates()
    {
        //reset childrens
        SkeletonAnimation[] spineAnims = new SkeletonAnimation[] {bearAnim, giraffeAnim, rhinoAnim};
        foreach (SkeletonAnimation anim in spineAnims)
        {
            anim.skeleton.SetToSetupPose();
            // A taunt cut off here never completes, so its raised sorting order is put back too.
            anim.GetComponent<Renderer>().sortingOrder = 1;
        }

        // The idle names use the prefixes m, g and n for bear, giraffe and rhino, the same
        // prefixes parsed elsewhere in this class.
        bearAnim.SetAnimation(0, "m_idle", true);
        giraffeAnim.SetAnimation(0, "g_idle", true);
        rhinoAnim.SetAnimation(0, "n_idle", true);
        bear.SetActive(true);
        giraffe.SetActive(true);
        rhino.SetActive(true);

        //reset toys/objects
        GameObject[] toys = new GameObject[]
        {
            car, bubbleSet, skippingRope, drawingSet
        };
        foreach (GameObject toy in toys)
        {
            toy.SetActive(true);
        }

        //disable bubbles emitted
        foreach (GameObject ps in bubbleParticleSystems)
        {
            if (ps)
            {
                if (ps.GetComponent<ParticleSystem>().isPlaying)
                {
                    ps.GetComponent<ParticleSystem>().Stop();
                }
            }
        }

        //disable spawned
        if (carSpine)
        {
            Destroy(carSpine);
        }

        robot.GetComponent<Animator>().SetTrigger("Idle");
        robot.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "robot_idle", true);
        // RobotWalk disables this collider, so it becomes tappable again only after a reset.
        robot.GetComponent<Collider2D>().enabled = true;
        // Once this Idle trigger takes effect, a running AirplaneFly sees a clip other than "Fly"
        // after its 0.2 s grace and stops.
        airplane.GetComponent<Animator>().SetTrigger("Idle");
        skippingRope.SetActive(true);

        GameObject[] ropes = new GameObject[] {bearJumpRope, giraffeJumpRope, rhinoJumpRope};
        foreach (GameObject rope in ropes)
        {
            if (rope)
            {
                // JumpRope's wait loop checks bearJumpRope, so destroying it here also ends that
                // loop.
                Destroy(rope);
            }
        }
    }

    /// <summary>
    /// Hides the static car and runs a spawned Spine car for the car clip's length. The characters
    /// laugh at 15% and 65% of the run, and the car moves to sorting order 10 at 49%. For example,
    /// with a 4 s clip the laughs come at 0.6 s and 2.6 s and the order changes at 1.96 s. The loop
    /// ends early if a reset destroys carSpine.
    /// </summary>
    private IEnumerator CarMove()
    {
        car.SetActive(false);

        float animLen = carAnimation.length;
        bool hasChangedZ = false;
        bool makeLaugh1 = false, makeLaugh2 = false;
        AudioManager.PlayAudio(AudioChannel.Remix, 0, true, false);

        carSpine = carSpinePrefab.Spawn();
        float t = 0;
        while (carSpine && t < animLen)
        {
            if (t / animLen >= 0.49f && !hasChangedZ)
            {
                hasChangedZ = true;
                carSpine.GetComponent<MeshRenderer>().sortingOrder = 10;
            }

            if (t / animLen >= 0.15f && !makeLaugh1)
            {
                makeLaugh1 = true;
                StartCoroutine(Laugh());
            }

            if (t / animLen >= 0.65f && !makeLaugh2)
            {
                makeLaugh2 = true;
                StartCoroutine(Laugh());
            }

            t += Time.deltaTime;
            yield return null;
        }

        if (carSpine)
        {
            Destroy(carSpine);
        }

        car.SetActive(true);
    }

    /// <summary>
    /// The run lasts the airplane clip's length. The characters laugh at 25% and 55% of it.
    /// </summary>
    private IEnumerator AirplaneFly()
    {
        Animator airplaneAnim = airplane.GetComponent<Animator>();
        float t = 0;
        bool makeLaugh1 = false, makeLaugh2 = false;
        AudioManager.PlayAudio(AudioChannel.Remix, 1, true, false);

        // ResetAllStates sets Idle just before this in the same frame, so clearing that pending
        // trigger lets Fly win.
        airplaneAnim.ResetTrigger("Idle");
        airplaneAnim.SetTrigger("Fly");
        while (t < airplaneAnimation.length)
        {
            // The first 0.2 s lets the Animator move into Fly. After that, any other clip ends the
            // flight.
            if (t > 0.2f && airplaneAnim.GetCurrentAnimatorClipInfo(0)[0].clip.name != "Fly")
            {
                break;
            }

            if (t / airplaneAnimation.length >= 0.25f && !makeLaugh1)
            {
                makeLaugh1 = true;
                StartCoroutine(Laugh());
            }

            if (t / airplaneAnimation.length >= 0.55f && !makeLaugh2)
            {
                makeLaugh2 = true;
                StartCoroutine(Laugh());
            }

            t += Time.deltaTime;
            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// The robot's collider is disabled so the robot cannot be tapped mid-walk. The walk ends when
    /// the clip length has elapsed or when the Spine animation is no longer "robot", for example
    /// after a reset.
    /// </summary>
    private IEnumerator RobotWalk()
    {
        float t = 0;
        SkeletonAnimation robotSpineAnim = robot.GetComponent<SkeletonAnimation>();
        Animator robotAnim = robot.GetComponent<Animator>();
        bool makeLaugh1 = false, makeLaugh2 = false;
        robot.GetComponent<Collider2D>().enabled = false;
        AudioManager.PlayAudio(AudioChannel.Remix, 4, true, false);

        // The Idle trigger set by the reset in the same frame is cleared so that Walk takes
        // effect.
        robotAnim.ResetTrigger("Idle");
        robotAnim.SetTrigger("Walk");
        robotSpineAnim.SetAnimation(0, "robot", true);
        while (robot && t < robotWalkAnimation.length)
        {
            if (!robot || robotSpineAnim.AnimationName != "robot")
            {
                break;
            }

            if (robot)
            {
                if (t / robotWalkAnimation.length >= 0.15f && !makeLaugh1)
                {
                    makeLaugh1 = true;
                    StartCoroutine(Laugh());
                }

                if (t / robotWalkAnimation.length >= 0.65f && !makeLaugh2)
                {
                    makeLaugh2 = true;
                    StartCoroutine(Laugh());
                }
            }
            else
            {
                break;
            }

            t += Time.deltaTime;
            yield return null;
        }

        robotSpineAnim.SetAnimation(0, "robot_idle", true);
        yield return null;
    }

    /// <summary>
    /// Hides the bubble set and loops each character's "&lt;prefix&gt;_bubble" animation. After
    /// loopAmount completions, that character returns to idle and the bubble set is shown again.
    /// The prefix comes from the object name: "Bear" gives m, "Giraffe" gives g, and anything else
    /// gives n.
    /// </summary>
    private void MakeBubbles(int loopAmount)
    {
        bubbleSet.SetActive(false);
        AudioManager.PlayAudio(AudioChannel.Remix, 2, true, false);
        SkeletonAnimation[] childrenSpines = new SkeletonAnimation[3] {bearAnim, giraffeAnim, rhinoAnim};

        for (int i = 0; i < childrenSpines.Length; i++)
        {
            string prefix = childrenSpines[i].name.Contains("Bear") ? "m" :
                childrenSpines[i].name.Contains("Giraffe") ? "g" : "n";

            Spine.AnimationState.CompleteDelegate onAnimComplete = null;
            // Each closure needs its own copy of the index. All iterations share the loop variable
            // i, which ends at 3.
            int childIndex = i;
            onAnimComplete = delegate(Spine.AnimationState state, int trackIndex, int loopCount)
            {
                if (loopCount >= loopAmount)
                {
                    childrenSpines[childIndex].SetAnimation(0, $"{prefix}_bubble", true)
                        .Complete -= onAnimComplete;
                    childrenSpines[childIndex].SetAnimation(0, $"{prefix}_idle", true);
                    bubbleSet.SetActive(true);
                }
            };
            childrenSpines[i].SetAnimation(0, $"{prefix}_bubble", true)
                .Complete += onAnimComplete;
        }
    }

    /// <summary>
    /// Plays each character's drawing animation once. The bear's completion is the one that shows
    /// the drawing set again.
    /// </summary>
    private void DrawPictures()
    {
        ResetAllStates();
        drawingSet.SetActive(false);
        AudioManager.PlayAudio(AudioChannel.Remix, 5, true, false);

        PlayAnimationSequence(giraffeAnim, "g_drawing", "g_idle");
        PlayAnimationSequence(rhinoAnim, "n_drawing", "n_idle");
        PlayAnimationSequence(bearAnim, "m_drawing", "m_idle");
    }

    /// <summary>
    /// Repeated taps on the same toy are not counted. For example, airplane, airplane, car gives 2
    /// increments, while alternating between two toys counts every tap.
    /// </summary>
    private void IncreaseProgressBar(GameObject toy)
    {
        if (lastUsedToy == toy.name)
        {
            return;
        }

        lastUsedToy = toy.name;
        progressbar.IncreaseProgress(1, toy.transform.position);
    }

    /// <summary>
    /// The animation does not loop, so with the default loopAmount of 1 the first Complete switches
    /// to idle. The drawing set reappears only when the "m_drawing" sequence ends.
    /// </summary>
    private void PlayAnimationSequence(SkeletonAnimation anim, string animationName, string animationIdleName,
        int loopAmount = 1)
    {
        Spine.AnimationState.CompleteDelegate onAnimComplete = null;
        onAnimComplete = delegate(Spine.AnimationState state, int trackIndex, int loopCount)
        {
            if (loopCount >= loopAmount)
            {
                state.GetCurrent(0).Complete -= onAnimComplete;
                state.SetAnimation(0, animationIdleName, true);
                anim.skeleton.SetToSetupPose();

                if (animationName == "m_drawing")
                {
                    drawingSet.SetActive(true);
                }
            }
        };

        //play the 1st animation
        anim.state.SetAnimation(0, animationName, false).Complete += onAnimComplete;
    }

    /// <summary>
    /// Hides the characters and the static rope, then spawns the three jump-rope prefabs. It waits
    /// for the bear rope's current track-0 duration times jumpCycles (for example, 1.2 s × 3 = 3.6
    /// s), or until a reset destroys that rope. This relies on each spawned prefab already playing
    /// an animation on track 0.
    /// </summary>
    private IEnumerator JumpRope(int jumpCycles = 3)
    {
        ResetAllStates();
        bear.SetActive(false);
        giraffe.SetActive(false);
        rhino.SetActive(false);
        skippingRope.SetActive(false);
        AudioManager.PlayAudio(AudioChannel.Remix, 3, true, false);

        bearJumpRope = bearJumpRopePrefab.Spawn();
        giraffeJumpRope = giraffeJumpRopePrefab.Spawn();
        rhinoJumpRope = rhinoJumpRopePrefab.Spawn();

        float t = 0;
        while (bearJumpRope && t < bearJumpRope.GetComponent<SkeletonAnimation>().state.GetCurrent(0).Animation.Duration *
               jumpCycles)
        {
            t += Time.deltaTime;
            yield return null;
        }

        skippingRope.SetActive(true);
        StartCoroutine(DisableJumpRopeIfPlayed());

        yield return null;
    }

    /// <summary>
    /// Destroys whichever rope instances still exist and shows the characters again.
    /// </summary>
    private IEnumerator DisableJumpRopeIfPlayed()
    {
        if (bearJumpRope)
        {
            Destroy(bearJumpRope);
        }

        if (giraffeJumpRope)
        {
            Destroy(giraffeJumpRope);
        }

        if (rhinoJumpRope)
        {
            Destroy(rhinoJumpRope);
        }

        bear.SetActive(true);
        giraffe.SetActive(true);
        rhino.SetActive(true);
        yield return null;
    }

    /// <summary>
    /// All three characters play a laugh once, and the routine waits for the bear's laugh entry to
    /// complete. The characters go back to idle only if the bear is still on "m_laugh", so an
    /// animation set by something else in the meantime is kept. The setup pose is applied both
    /// before and after.
    /// </summary>
    private IEnumerator Laugh()
    {
        bearAnim.skeleton.SetToSetupPose();
        giraffeAnim.skeleton.SetToSetupPose();
        rhinoAnim.skeleton.SetToSetupPose();
        giraffeAnim.state.SetAnimation(0, "g_laugh", false);
        rhinoAnim.state.SetAnimation(0, "n_tap_laugh", false);
        bearAnim.state.SetAnimation(0, "m_laugh", false);
        AudioManager.PlayAudio(AudioChannel.Remix, Random.Range(6, 7), false, true);
        yield return new Spine.WaitForSpineAnimationComplete(bearAnim.state.GetCurrent(0));
        if (bearAnim.AnimationName == "m_laugh")
        {
            bearAnim.state.SetAnimation(0, "m_idle", true);
            giraffeAnim.state.SetAnimation(0, "g_idle", true);
            rhinoAnim.state.SetAnimation(0, "n_idle", true);
        }

        bearAnim.skeleton.SetToSetupPose();
        giraffeAnim.skeleton.SetToSetupPose();
        rhinoAnim.skeleton.SetToSetupPose();
    }
}
