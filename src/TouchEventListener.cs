/*
 * AddOn reuses a listener already on the object, so repeated calls share one component and one
 * onClick, and assigning onClick replaces the earlier handler. The EventSystem calls
 * OnPointerClick, which forwards the object, its eventTag and the event data, and does nothing
 * while onClick is null.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

// Click listener added to a GameObject; a click calls onClick(gameObject, eventTag, eventData).
public class TouchEventListener : MonoBehaviour, IPointerClickHandler
{
    public Action<GameObject, string, PointerEventData> onClick;
    public string eventTag;

    public static TouchEventListener AddOn(GameObject go)
    {
        TouchEventListener listener = go.GetComponent<TouchEventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<TouchEventListener>();
        }
        return listener;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (onClick != null)
        {
            onClick(gameObject, eventTag, eventData);
        }
    }
}
