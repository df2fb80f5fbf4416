/*
 * Runs a playground level where three characters (bear, giraffe, rhino) are dragged onto six
 * playground items. Dropping a character on an item spawns that character's Spine prefab for the
 * item, plays its "action" animation and a sound, hides both the item and the character, and may
 * raise the progress bar. Tapping a spawned prefab reverses this: the prefab is destroyed, the
 * character reappears at its spot, the item is shown again and dragging restarts at once. Awake
 * builds the item-name-to-prefab table, stores the characters' start positions and subscribes to
 * the drag and progress events. A coroutine meanwhile switches idle characters to "notHappy" now
 * and then.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FentaTia;
using FentaTia.GeekyInput;
using Spine;
using Spine.Unity;
using UnityEngine;
using Event = Spine.Event;
using static AudioManager;

public class LevelPlayground : BaseLevel
{
    /// <summary>
    /// The order bear, giraffe, rhino is also the index order (0, 1, 2) used to pick a prefab from
    /// each item's array in onDragEnd.
    /// </summary>
    public GameObject bear, giraffe, rhino;

    //prefabs
    public GameObject[] ballsPrefabs, carPrefabs, motoPrefabs, swingPrefabs, trampPrefabs, slidePrefabs;
    /// <summary>
    /// Awake pairs these items with playgroundItemsPrefabs by index, so both must follow the same
    /// order. Item names become dictionary keys, so two items with the same name would make Add
    /// throw.
    /// </summary>
    public GameObject[] playgroundItems = new GameObject[6];
    /// <summary>
    /// Awake replaces this array with the six inspector prefab arrays.
    /// </summary>
    public GameObject[][] playgroundItemsPrefabs = new GameObject[6][];
    /// <summary>
    /// Keys are item object names, and onDragEnd matches them as substrings of the overlapped
    /// object's name.
    /// </summary>
    private Dictionary<string, GameObject[]> playgroundDict = new Dictionary<string, GameObject[]>(6);
    public Progressbar progressbar;
    /// <summary>
    /// Progress grows only when the item differs from the previous successful drop. For example,
    /// Car, Car, Balls gives two increments, not three.
    /// </summary>
    private string lastUsedItem = string.Empty;

    protected override void Awake()
    {
        base.Awake();
        // Each inner array is indexed by character (0 bear, 1 giraffe, 2 rhino), and its position
        // here must match its item's slot in playgroundItems.
        playgroundItemsPrefabs = new GameObject[][]
        {
            ballsPrefabs, carPrefabs, motoPrefabs, swingPrefabs, trampPrefabs, slidePrefabs
        };

        Transform[] children = new Transform[] {bear.transform, giraffe.transform, rhino.transform};
        for (int i = 0; i < children.Length; i++)
        {
            // basePositions is a dictionary, so it throws if two of these transforms are the same
            // object.
            basePositions.Add(children[i], children[i].position);
        }

        for (int i = 0; i < playgroundItems.Length; i++)
        {
            playgroundDict.Add(playgroundItems[i].name, playgroundItemsPrefabs[i]);
        }

        // DragController.OnDragEnd is static, so OnDestroy removes this handler to keep the
        // destroyed level from receiving it.
        DragController.OnDragEnd += onDragEnd;
        progressbar.OnProgressMax += OnMaxProgressEnableNextLevel;
        StartCoroutine(ChildrenAttentionRoutine());
    }

    private void Update()
    {
        if (GeekyInput.HasTouches())
        {
            if (GeekyInput.TapOnce())
            {
                // The hit test uses the first touch converted to world space through the main
                // camera.
                Collider2D collider =
                    Physics2D.OverlapPoint(GeekyInput.GetTouch(0).GetWorldPosition(Camera.main));
                if (collider)
                {
                    SkeletonAnimation spine = collider.GetComponent<SkeletonAnimation>();
                    if (collider && spine)
                    {
                        foreach (GameObject item in playgroundItems)
                        {
                            // A spawned prefab is recognised when its name, passed through
                            // UnClone, contains a playground item's name.
                            if (collider.name.UnClone().Contains(item.name))
                            {
                                // The same name must also contain a character name. When several
                                // match, the last one in the bear, giraffe, rhino order wins.
                                GameObject child = null;
                                foreach (GameObject ch in new GameObject[] {bear, giraffe, rhino})
                                {
                                    if (collider.name.UnClone().Contains(ch.name))
                                    {
                                        child = ch;
                                    }
                                }

                                // A name with no character in it ends the whole Update for this
                                // frame.
                                if (!child)
                                {
                                    return;
                                }

                                // Only x and y come from the tapped prefab. The character keeps
                                // its own z.
                                child.transform.position =
                                    new Vector3(collider.transform.position.x, collider.transform.position.y,
                                        child.transform.position.z);
                                child.SetActive(true);

                                Destroy(collider.gameObject);

                                // This shows the item again after onDragEnd hid it.
                                for (int i = 0; i < playgroundItems.Length; i++)
                                {
                                    if (playgroundItems[i].name == item.name)
                                    {
                                        playgroundItems[i].SetActive(true);
                                    }
                                }

                                // Dragging starts from the tap itself, so the restored character
                                // can be moved straight away.
                                DragController.Instance.StartDragRoutine(child
                                    .GetComponent<Collider2D>());
                            }
                        }
                    }
                }
            }
        }
    }

    //[Idle Variety for children]
    private IEnumerator ChildrenAttentionRoutine()
    {
        GameObject[] children = new GameObject[] {bear, giraffe, rhino};
        SkeletonAnimation[] childrenSpines = new SkeletonAnimation[children.Length];
        float[] times = new float[children.Length];
        float[] timers = new float[children.Length];

        // The delegate is declared as null first so that its body can refer to itself when it
        // unsubscribes.
        Spine.AnimationState.CompleteDelegate onAnimComp = null;
        onAnimComp = delegate(Spine.AnimationState state, int trackIndex, int loopCount)
        {
            state.GetCurrent(0).Complete -= onAnimComp;
            if (state.GetCurrent(0).Animation.Name == "notHappy")
            {
                // The character prefix is the first letter of the first animation in the skeleton
                // data. For example, if that animation is "m_idle", the state returns to "m_idle".
                string childInitial = state.Data.SkeletonData.Animations.ToArray()[0].Name.Substring(0, 1);
                state.SetAnimation(0, $"{childInitial}_idle", true);
            }
        };

        for (int i = 0; i < children.Length; i++)
        {
            childrenSpines[i] = children[i].GetComponent<SkeletonAnimation>();
            // The int overload of Random.Range excludes its upper bound, so each threshold is 3 or
            // 4 seconds.
            timers[i] = Random.Range(3,5);
        }
        
        while (true)
        {
            for (int i = 0; i < childrenSpines.Length; i++)
            {
                if (childrenSpines[i].AnimationName.Contains("_idle"))
                {
                    // The routine waits on one character at a time, so the other characters'
                    // timers do not advance during this inner loop.
                    while (times[i] < timers[i])
                    {
                        times[i] += Time.deltaTime;
                        yield return null;
                    }

                    if (times[i] > timers[i])
                    {
                        // Idle is checked again because the character may have left idle while the
                        // timer ran.
                        if (childrenSpines[i].AnimationName.Contains("_idle"))
                        {
                            childrenSpines[i].state
                                .SetAnimation(0, "notHappy", false)
                                .Complete += onAnimComp;
                        }

                        times[i] = 0;
                    }
                }
            }

            // This waits 3, 4 or 5 seconds, since the int overload excludes 6.
            yield return new WaitForSeconds(Random.Range(3, 6));
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        DragController.OnDragEnd -= onDragEnd;
    }

    /// <summary>
    /// Play an animation, specifying how many times it was looped and then the given animation is played.
    /// </summary>
    /// <param name="spineAnim">Spine to play the animations to</param>
    /// <param name="animation1">1st animation to play</param>
    /// <param name="loopTimes">How many times are we supposed to loop the given animation</param>
    /// <param name="animation2">2nd animation to play when the [loopTimes] has been reached</param>
    private float PlayAnimation(SkeletonAnimation spineAnim, string animation1, string animation2, int loopTimes = 1)
    {
        // Complete fires at the end of each loop, and loopCount counts the completions. Once
        // loopTimes is reached, the handler unsubscribes and switches to animation2.
        Spine.AnimationState.CompleteDelegate onAnimComplete = null;
        onAnimComplete = delegate(Spine.AnimationState state, int trackIndex, int loopCount)
        {
            if (loopCount >= loopTimes)
            {
                spineAnim.state.GetCurrent(0).Complete -= onAnimComplete;
                // Resetting to the setup pose clears bone and slot values left by animation1
                // before animation2 starts.
                spineAnim.skeleton.SetToSetupPose();
                spineAnim.state.SetAnimation(0, animation2, true);
            }
        };

        spineAnim.skeleton.SetToSetupPose();
        spineAnim.state.SetAnimation(0, animation1, true).Complete += onAnimComplete;

        // The returned value is the looped span. For example, a 1.5 s animation with loopTimes 2
        // returns 3 s.
        return spineAnim.state.GetCurrent(0).Animation.Duration * loopTimes;
    }

    #region Drag Events - [DragController.cs]

    /// <summary>
    /// DragController calls this when a drag ends, passing the dragged object and whatever it
    /// overlaps, or null if it overlaps nothing.
    /// </summary>
    private void onDragEnd(GameObject dragObject, GameObject overlapObject)
    {
        if (!overlapObject)
        {
            ResetPosition(dragObject.transform,false,false); //go back to original position;
        }
        else if (overlapObject)
        {
            GameObject spawnedItem = null;
            // A character dropped onto another character sends that character back to its start
            // position and makes it visible.
            foreach (GameObject child in new GameObject[] {bear, giraffe, rhino})
            {
                if (overlapObject.name.Contains(child.name))
                {
                    ResetPosition(child.transform,false,false); //go back to original position;
                    child.SetActive(true);
                }
            }

            foreach (KeyValuePair<string, GameObject[]> item in playgroundDict)
            {
                if (overlapObject.name.Contains(item.Key))
                {
                    // The prefab index depends on the dragged object: bear 0, giraffe 1, rhino 2.
                    // Any other dragged object spawns nothing.
                    spawnedItem = dragObject.name == bear.name ? item.Value[0].Spawn() :
                        dragObject.name == giraffe.name ? item.Value[1].Spawn() :
                        dragObject.name == rhino.name ? item.Value[2].Spawn() : null;
                    if (spawnedItem)
                    {
                        spawnedItem.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "action", false);
                    }

                    //play audios
                    int audioIndex = 0;
                    // Sound indices: Car and Moto use 1, Tramp 2, Balls 3, Swing comes from
                    // Random.Range. Slide and any other key keep 0.
                    switch (item.Key)
                    {
                        case "Car":
                        case "Moto":
                            {
                                audioIndex = 1;
                                break;
                            }
                        case "Tramp":
                            {
                                audioIndex = 2;
                                break;
                            }
                        case "Balls":
                            {
                                audioIndex = 3;
                                break;
                            }
                        case "Swing":
                            {
                                audioIndex = Random.Range(4, 5);
                                break;
                            }
                    }
                    AudioManager.PlayAudio(AudioChannel.Music, audioIndex, false, false);

                    if (lastUsedItem != item.Key)
                    {
                        lastUsedItem = item.Key;
                        progressbar.IncreaseProgress(1, spawnedItem.transform.position);
                    }
                }
            }

            // On success, the item and the dragged character are hidden until the spawned prefab
            // is tapped in Update.
            if (spawnedItem)
            {
                dragObject.SetActive(false);
                overlapObject.SetActive(false);
                ResetPosition(dragObject.transform,false,false);
            }
            else
            {
                Debug.Log("Undefined object.");
            }
        }
    }

    #endregion
}
