using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Pans only on middle-button drags; left and right drags never reach the base class, so they do
/// not scroll.
/// </summary>
public class MyScrollRect : ScrollRect
{
    public override void OnBeginDrag(PointerEventData eventData)
    {
        //if user dragged with mouse wheel button
        if (eventData.button == PointerEventData.InputButton.Middle)
        {
            //set it to left mouse button to allow dragging
            eventData.button = PointerEventData.InputButton.Left;

            // The base ScrollRect ignores drags from any button but Left, so the button is
            // relabelled before forwarding.
            base.OnBeginDrag(eventData);
        }
    }
    
    public override void OnEndDrag(PointerEventData eventData)
    {
        //if user dragged with mouse wheel button
        if (eventData.button == PointerEventData.InputButton.Middle)
        {
            //set it to left mouse button to allow dragging
            eventData.button = PointerEventData.InputButton.Left;

            // All three handlers must filter alike, so the base never gets a drag without its
            // begin.
            base.OnEndDrag(eventData);
        }
    }
    
    public override void OnDrag(PointerEventData eventData)
    {
        //if user dragged with mouse wheel button
        if (eventData.button == PointerEventData.InputButton.Middle)
        {
            //set it to left mouse button to allow dragging
            eventData.button = PointerEventData.InputButton.Left;

            base.OnDrag(eventData);
        }
    }
}
