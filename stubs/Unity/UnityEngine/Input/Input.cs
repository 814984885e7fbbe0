// Stand-in for Unity's Input (UnityEngine), written from what the game calls: the start and the tests set the pointer, keys and touches; a press counts as "down" in the first frame that asks.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly Dictionary<int, Press> s_buttons = new Dictionary<int, Press>();
		private static readonly Dictionary<KeyCode, Press> s_keys = new Dictionary<KeyCode, Press>();
		private static Touch[] s_touches = new Touch[0];

		public static Vector3 mousePosition { get; set; }

		public static Vector2 mouseScrollDelta { get; set; }

		public static bool multiTouchEnabled { get; set; } = true;

		public static int touchCount { get { return s_touches.Length; } }

		public static void SetTouches(params Touch[] touches)
		{
			s_touches = touches ?? new Touch[0];
		}

		public static Touch GetTouch(int index)
		{
			return s_touches[index];
		}

		public static void SetMouseButton(int button, bool pressed)
		{
			Set(s_buttons, button, pressed);
		}

		public static bool GetMouseButton(int button)
		{
			return Get(s_buttons, button).IsDown;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return Get(s_buttons, button).Changed(true);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return Get(s_buttons, button).Changed(false);
		}

		public static void SetKey(KeyCode key, bool pressed)
		{
			Set(s_keys, key, pressed);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return Get(s_keys, key).Changed(true);
		}

		private static void Set<T>(Dictionary<T, Press> presses, T id, bool pressed)
		{
			Press press = Get(presses, id);
			if (press.IsDown != pressed)
			{
				press.IsDown = pressed;
				press.Frame = -1;
			}
			presses[id] = press;
		}

		private static Press Get<T>(Dictionary<T, Press> presses, T id)
		{
			Press press;
			if (!presses.TryGetValue(id, out press))
			{
				presses[id] = press = new Press { Frame = int.MinValue };
			}
			return press;
		}

		private class Press
		{
			public bool IsDown;
			public int Frame;

			public bool Changed(bool toDown)
			{
				if (Frame == -1)
				{
					Frame = Time.frameCount;
				}
				return IsDown == toDown && Frame == Time.frameCount;
			}
		}
	}
}
