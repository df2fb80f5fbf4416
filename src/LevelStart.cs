/*
 * Drives a start scene. Menu buttons get click sounds, and pressing Play plays a bus sequence that
 * leaves the children behind. Each child greets, the teacher waves, and everyone walks toward the
 * kindergarten before the next level loads. A child tapped at any time starts walking at once. The
 * childsAreMoving flags, shared by Update, LevelRoutine and MoveCharacterToSchool, keep that child
 * from being greeted or sent walking a second time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using FentaTia;
using static FentaTia.GeekyExtensions;
using FentaTia.GeekyInput;
using Spine;

public class LevelStart : BaseLevel
{
    [Space]
    public GameObject busPrefab;
    public GameObject buttonPlay;
    public GameObject[] mainMenuButtons;
    [Space]
    public Transform teacher;
    public Transform kindergartenTrans;
    public Transform[] children;
    [Space]
    public SkeletonAnimation[] childrenSpine;
    public SkeletonAnimation teacherSpine;

    /// <summary>
    /// Indexed like children and childrenSpine; once set to true, a flag is never cleared.
    /// </summary>
    private bool[] childsAreMoving = new bool[3];

    protected override void Awake()
    {
        base.Awake();
        AssignMenuButtons();
    }

    void Start()
    {
        AudioManager.PlayMusic();
    }

    void Update()
    {
        // A tapped child with the Child tag walks off right away; MoveCharacterToSchool ignores it
        // if it is already walking.
        if (GeekyInput.TapOnce())
        {
            Collider2D rcHit = Physics2D.OverlapPoint(GeekyInput.GetTouch(0).GetWorldPosition(Camera.main));
            if (rcHit && rcHit.tag == "Child")
            {
                StartCoroutine(MoveCharacterToSchool(rcHit.transform, rcHit.GetComponent<SkeletonAnimation>()));
            }
        }
    }

    void AssignMenuButtons()
    {
        buttonPlay.GetComponent<Button>().onClick.AddListener(() =>
        {
            AudioManager.PlayAudio(0, 2, false, true);
        });
        foreach(var button in mainMenuButtons)
        {
            // Declared inside the loop so each listener captures its own value: clip 1 for
            // ButtonDonate, 0 for the rest.
            int clipIndex = 0;
            if (button.name == "ButtonDonate")
            {
                clipIndex = 1;
            }
            else
            {
                clipIndex = 0;
            }
            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                AudioManager.PlayAudio(0, clipIndex, false, true);
            });
        }
    }
    
    public void ButtonPlay()
    {
        Destroy(buttonPlay);
        foreach (var button in mainMenuButtons)
        {
            button.SetActive(false);
        }
        StartCoroutine(LevelRoutine());
    }
    
    public void SetActiveMenuButtons(bool state)
    {
        foreach(var button in mainMenuButtons)
        {
            button.SetActive(state);
        }
    }

    IEnumerator LevelRoutine()
    {
        // The bus spawns one screen width plus its own width to the right, stops at x = 0 after 2
        // s, and then leaves by the same distance to the left.
        GameObject bus = (GameObject)busPrefab
                                    .Spawn(new Vector3(Camera.main.GetWidth() + busPrefab.GetComponent<MeshRenderer>().bounds.size.x,
                                                       busPrefab.transform.position.y,
                                                       busPrefab.transform.position.z), 
                                           Quaternion.identity);
        Vector3 busPosA = bus.transform.position;
        Vector3 busPosB = new Vector3(0f, bus.transform.position.y, bus.transform.position.z);
        Vector3 busPosC = new Vector3(-Camera.main.GetWidth() - busPrefab.GetComponent<MeshRenderer>().bounds.size.x, 
                                      bus.transform.position.y, 
                                      bus.transform.position.z);

        AudioManager.PlayAudio(0, 3);
        yield return Lerp.Vector3(delegate (Vector3 val)
                                  {
                                      if(bus)
                                      {
                                          bus.transform.position = val;
                                      }
                                  }, 
                                  busPosA, 
                                  busPosB, 
                                  2f, 
                                  Lerp.LerpType.Sinerp);
        SkeletonAnimation busSkeletonAnimation = bus.GetComponent<SkeletonAnimation>();
        // The children only appear once the bus has stopped at x = 0.
        busSkeletonAnimation.state.ClearTrack(0);
        for (int i = 0; i < children.Length; i++)
        {
            children[i].gameObject.SetActive(true);
        }
        busSkeletonAnimation.state.SetAnimation(0, "car_toy", true);
        // Not yielded, so the toy animation speeds from 0 to 1 over 1 s while the bus drives off.
        Lerp.Float(delegate (float val) { busSkeletonAnimation.timeScale = val; },
                   0f, 
                   1f, 
                   1f, 
                   Lerp.LerpType.Quadratic);
        yield return Lerp.Vector3(delegate (Vector3 val) { bus.transform.position = val; },
                                  busPosB, 
                                  busPosC, 
                                  2f, 
                                  Lerp.LerpType.Quadratic);
        Destroy(bus);

        for (int i = 0; i < childrenSpine.Length; i++)
        {
            if (!childsAreMoving[i])
            {
                AudioManager.PlayAudio(0, 4);
                TrackEntry te = childrenSpine[i].state.SetAnimation(0, "hello", false);
                float t = 0f;
                // The greeting waits its animation's length, but ends early if the animation
                // changes, for example when a tap sends the child walking mid-wave.
                while (t < te.Animation.Duration)
                {
                    if (childrenSpine[i].AnimationName != "hello")
                    {
                        break;
                    }
                    t += Time.deltaTime;
                    yield return null;
                }
                if (!childsAreMoving[i])
                {
                    childrenSpine[i].state.SetAnimation(0, "idle_bag", true);
                }
            }
        }
        yield return new WaitForSeconds(0.5f);
        AudioManager.PlayAudio(0, 5);
        yield return new WaitForSpineAnimationComplete(teacherSpine.SetAnimation(0, "t_hand", false));
        teacherSpine.SetAnimation(0, "t_idle", true);
        AudioManager.PlayAudio(0, 6);
        // Children still waiting leave 0.5 s apart; their walks are not awaited, but the teacher's
        // 5 s walk is, so the level loads after she arrives.
        for (int i = 0; i < children.Length; i++)
        {
            if (!childsAreMoving[i])
            {
                StartCoroutine(MoveCharacterToSchool(children[i], childrenSpine[i]));
                yield return new WaitForSeconds(0.5f);
            }
        }
        yield return StartCoroutine(MoveCharacterToSchool(teacher, teacherSpine, duration: 5f));
        LoadNextLevel(loadNextScene: true);
    }

    /// <summary>
    /// A child is matched to its flag by name. The teacher matches none, gets index -1, and always
    /// walks with no flag set.
    /// </summary>
    IEnumerator MoveCharacterToSchool(Transform charTrans, SkeletonAnimation charSpine, float duration = 3f)
    {
        int childIndex = -1;
        for (int i = 0; i < children.Length; i++)
        {
            if (charTrans.name == children[i].name)
            {
                childIndex = i;
                break;
            }
        }
        if (childIndex < 0 || !childsAreMoving[childIndex])
        {
            if (childIndex >= 0)
            {
                childsAreMoving[childIndex] = true;
            }
            AudioManager.PlayAudio(0, 6);
            charSpine.SetAnimation(0, "walk_back", true);
            Vector3 startSize = Vector3.one;
            Vector3 endSize = Vector3.one * 0.4f;
            // Not yielded, so the shrink to 0.4 runs in parallel with the yielded move and ends
            // together with it, which makes the walker seem to recede.
            Lerp.Vector3(vec =>
            {
                if (charTrans)
                {
                    charTrans.localScale = new Vector3(vec.x, vec.y, 1f);
                }
            }, startSize, endSize, duration, Lerp.LerpType.Smoothstep);
            Vector3 startPos = charTrans.position;
            Vector3 endPos = kindergartenTrans.position;
            yield return Lerp.Vector3(vec =>
            {
                if (charTrans)
                {
                    charTrans.position = vec;
                }
            }, startPos, endPos, duration, Lerp.LerpType.Smoothstep);
            // The walker is hidden on arrival and stays hidden.
            charTrans.gameObject.SetActive(false);
        }
    }
}
