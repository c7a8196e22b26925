// Stand-in of the app's UIEventListener component: pointer events executed on it go to its listeners.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIEventListener : MonoBehaviour
{
    Action<EventTriggerType, BaseEventData> listeners;

    public void AddListener(Action<EventTriggerType, BaseEventData> listener)
    {
        listeners += listener;
    }

    public void RemoveListener()
    {
        listeners = null;
    }

    public void OnPointerDown(PointerEventData eventData) => listeners?.Invoke(EventTriggerType.PointerDown, eventData);
    public void OnPointerUp(PointerEventData eventData) => listeners?.Invoke(EventTriggerType.PointerUp, eventData);
    public void OnPointerClick(PointerEventData eventData) => listeners?.Invoke(EventTriggerType.PointerClick, eventData);
}
