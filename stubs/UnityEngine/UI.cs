/*
 * Plain stand-in for Unity's UI and event system (not the engine): buttons whose onClick holds
 * persistent calls (target, method, argument) that Instantiate remaps, texts and images that hold
 * what they would show. No pointer is ever over the UI: clicks on it come only from the host.
 */
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.UI {
	public class Text : MonoBehaviour {
		public string text = "";
	}

	public class Image : MonoBehaviour {
		public Sprite sprite;
	}

	public class Button : MonoBehaviour {
		public bool interactable = true;
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public class ButtonClickedEvent {
			readonly List<(Object target, string method, object argument)> calls = new List<(Object, string, object)>();

			public void AddPersistent(Object target, string method, object argument = null) {
				calls.Add((target, method, argument));
			}

			internal ButtonClickedEvent Clone(Dictionary<Object, Object> map) {
				ButtonClickedEvent copy = new ButtonClickedEvent();
				foreach ((Object target, string method, object argument) in calls) {
					copy.calls.Add(((Object)Engine.Remap(target, map), method, Engine.Remap(argument, map)));
				}
				return copy;
			}

			public void Invoke() {
				foreach ((Object target, string method, object argument) in calls) {
					int count = argument == null ? 0 : 1;
					foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)) {
						if (m.Name == method && m.GetParameters().Length == count) {
							m.Invoke(target, count == 0 ? null : new[] { argument });
							break;
						}
					}
				}
			}
		}
	}
}

namespace UnityEngine.EventSystems {
	public class EventSystem {
		public bool IsPointerOverEventSystemObject() {
			return false;
		}
	}

	public static class EventSystemManager {
		public static readonly EventSystem currentSystem = new EventSystem();
	}
}
