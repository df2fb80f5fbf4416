using UnityEngine;

namespace FentaTia.GeekyInput
{
    /// <summary>
    /// One answer for touch and mouse: touch 0 when there are touches, else the left mouse button.
    /// </summary>
    public static class GeekyInput
    {
        /// <summary>True only in the frame the touch or the mouse goes down.</summary>
        public static bool TapOnce()
        {
            return Input.touchCount > 0 ? Input.GetTouch(0).phase == TouchPhase.Began : Input.GetMouseButtonDown(0);
        }

        /// <summary>True only in the frame the touch or the mouse comes up.</summary>
        public static bool TapReleased()
        {
            if (Input.touchCount > 0)
            {
                TouchPhase phase = Input.GetTouch(0).phase;
                return phase == TouchPhase.Ended || phase == TouchPhase.Canceled;
            }
            return Input.GetMouseButtonUp(0);
        }

        /// <summary>True in every frame the touch or the mouse is down, the first included.</summary>
        public static bool TapHold()
        {
            return Input.touchCount > 0 || Input.GetMouseButton(0);
        }

        public static bool HasTouches()
        {
            return TapHold();
        }

        /// <summary>The touch at index, or one made from the mouse when there are no touches.</summary>
        public static Touch GetTouch(int index)
        {
            if (Input.touchCount > index)
                return Input.GetTouch(index);

            Touch mouseTouch = new Touch();
            mouseTouch.position = Input.mousePosition;
            mouseTouch.phase = TapOnce() ? TouchPhase.Began : TapReleased() ? TouchPhase.Ended : TouchPhase.Moved;
            return mouseTouch;
        }

        public static Vector2 GetWorldPosition(this Touch touch, Camera camera)
        {
            return camera.ScreenToWorldPoint(touch.position);
        }
    }
}
