// Stand-in for Unity (stubs/): the host's UI click, as the EventSystem delivers a mouse click.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>
        /// Moves the mouse to the point and clicks the UI there: the topmost raycast graphic takes it,
        /// and the click goes to the first IPointerClickHandler on it or its parents. True if handled.
        /// Works with or without an EventSystem in the scene.
        /// </summary>
        public static bool ClickUI(Vector2 screenPoint)
        {
            MoveMouse(screenPoint);
            var hits = new List<RaycastResult>();
            EventSystem.Raycast(screenPoint, hits);
            if (hits.Count == 0) return false;

            GameObject handler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hits[0].gameObject);
            if (handler == null) return false;
            var eventData = new PointerEventData(EventSystem.current) { position = screenPoint, pointerId = -1 };
            return ExecuteEvents.Execute(handler, eventData, ExecuteEvents.pointerClickHandler);
        }
    }
}
