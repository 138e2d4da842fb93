using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// This button is a custom button component for game UI.
/// It also support binding with a custom data.
/// </summary>
public class UIButton : UIDataCart, IPointerClickHandler
{
    public delegate void ClickDelegate(UIButton button);

    /// <summary>
    /// this delegate is called when button was clicked.
    /// </summary>
    public event ClickDelegate onClick;

    /// <summary>
    /// Called by the event system when the pointer clicks this button.
    /// </summary>
    /// <param name="eventData"></param>
    public virtual void OnPointerClick( PointerEventData eventData )
    {
        // Clicks with no subscribers are ignored. Subclasses can override this to change click
        // handling.
        if (onClick != null)
            onClick(this);
    }
}
