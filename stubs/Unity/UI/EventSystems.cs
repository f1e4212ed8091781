// Stand-in for Unity's UnityEngine.EventSystems: the event system's selection, pointer event data and
// the pointer handler interfaces. No pointer raycasting: the host calls the handlers itself.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();
        private GameObject _selected;

        public static EventSystem current
        {
            get
            {
                _systems.RemoveAll(s => s == null);
                return _systems.Count > 0 ? _systems[0] : null;
            }
        }

        /// <summary>
        /// Only Selectable components hear of the change here. Unity sends the select and deselect
        /// events to every handler on both objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (_selected == selected)
            {
                return;
            }
            var old = _selected;
            _selected = selected;
            if (old != null)
            {
                foreach (var s in old.GetComponents<UnityEngine.UI.Selectable>())
                {
                    s.OnDeselected();
                }
            }
            if (selected != null)
            {
                foreach (var s in selected.GetComponents<UnityEngine.UI.Selectable>())
                {
                    s.OnSelected();
                }
            }
        }

        private void OnEnable()
        {
            _systems.Add(this);
        }

        private void OnDisable()
        {
            _systems.Remove(this);
        }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
        /// <summary>
        /// The argument is ignored here, whereas Unity's BaseEventData keeps the event system it is
        /// given.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }
}
