/*
 * On a tap over the collider named "HoneyPot", the pot's sprite switches to its spoonless version
 * and a draggable spoon object is created and handed to DragController; on release, the sprite is
 * restored and the spoon is destroyed.
 */
using FentaTia.GeekyInput;
using UnityEngine;

public class HoneySpotController : MonoBehaviour
{
    public Sprite withSpoon;
    public Sprite withoutSpoon;
    public Sprite spoonSprite;

    private Collider2D spoonRcHit;
    private GameObject spoon;
    private SpriteRenderer sr;

    private void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (GeekyInput.TapOnce())
        {     
            // The tap's screen position is converted to world space; OverlapPoint returns null
            // when no collider lies there.
            spoonRcHit = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            if (spoonRcHit && spoonRcHit.name == "HoneyPot")
            {
                CreateSpoon();
            }
        }
        else if (GeekyInput.TapReleased() && spoonRcHit)
        {
            sr.sprite = withSpoon;
            // Clearing the hit stops later releases from re-entering this branch.
            spoonRcHit = null;
            Destroy(spoon);
        }
    }

    void CreateSpoon()
    {
        sr.sprite = withoutSpoon;
        spoon = new GameObject("HoneySpoon", typeof(SpriteRenderer));
        // The spoon appears half a unit above the pot.
        spoon.transform.position = new Vector3(transform.position.x, transform.position.y + 0.5f, transform.position.z);
        var spoonSr = spoon.GetComponent<SpriteRenderer>();
        spoonSr.sprite = spoonSprite;
        spoonSr.sortingLayerName = "Highest";
        spoonSr.sortingOrder = 5;
        spoon.layer = LayerMask.NameToLayer("Draggable");
        // The BoxCollider2D is added after the sprite is set, so Unity sizes it to that sprite's
        // bounds.
        var spoonCollider = spoon.AddComponent<BoxCollider2D>();
        spoonCollider.isTrigger = true;
        DragController.Instance.StartDragRoutine(spoon.GetComponent<Collider2D>());
    }
}
