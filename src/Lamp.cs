using FentaTia.GeekyInput;
using UnityEngine;

/// <summary>
/// The Bedroom's lamp: a tap switches it while it is enabled, and the sprite shows on or off.
/// </summary>
public class Lamp : MonoBehaviour
{
    public bool isOn = true;
    public bool isEnabled = false;

    public Sprite lampOn;
    public Sprite lampOff;

    private SpriteRenderer sr;

    void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        if (isEnabled && GeekyInput.TapOnce())
        {
            Collider2D hit = Physics2D.OverlapPoint(GeekyInput.GetTouch(0).GetWorldPosition(Camera.main));
            if (hit && hit.gameObject == gameObject)
                isOn = !isOn;
        }

        sr.sprite = isOn ? lampOn : lampOff;
    }
}
