// The host's part of Unity's scene loader: sets serialized fields by reflection and makes objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Example
{
	public static class Util
	{
		/// <summary>
		/// DeclaredOnly makes each class level searched on its own. Walking the base types this way
		/// reaches private fields of base classes, which a lookup on the derived type does not
		/// return.
		/// </summary>
		const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static FieldInfo FindField(Type type, string field)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo info = t.GetField(field, FIELDS);
				if (info != null)
					return info;
			}
			// A misspelt field name throws here rather than being ignored.
			throw new MissingFieldException(type.Name, field);
		}

		// Sets a field (public or private, through base classes), as Unity's loader does with serialized data.
		// Converts: GameObject -> component of the field's type, sequences -> arrays or lists of the field's element type.
		public static T Set<T>(T obj, string field, object value)
		{
			FieldInfo info = FindField(obj.GetType(), field);
			info.SetValue(obj, Convert(value, info.FieldType));
			return obj;
		}

		public static object Get(object obj, string field)
		{
			return FindField(obj.GetType(), field).GetValue(obj);
		}

		public static object Convert(object value, Type type)
		{
			// Null and values already of the field's type are stored unchanged.
			if (value == null || type.IsInstanceOfType(value))
				return value;
			if (value is GameObject go && typeof(Component).IsAssignableFrom(type))
				return go.GetComponent(type);
			if (value is Component comp && type == typeof(GameObject))
				return comp.gameObject;
			// Strings are excluded because a string is also a sequence of chars.
			if (value is IEnumerable seq && !(value is string))
			{
				Type elem = type.IsArray ? type.GetElementType()
					: type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
				if (elem != null)
				{
					var items = new List<object>();
					foreach (object item in seq)
						items.Add(Convert(item, elem));
					if (type.IsArray)
					{
						Array array = Array.CreateInstance(elem, items.Count);
						for (int i = 0; i < items.Count; ++i)
							array.SetValue(items[i], i);
						return array;
					}
					// A new list is made each time, so fields never share one list.
					IList list = (IList)Activator.CreateInstance(type);
					foreach (object item in items)
						list.Add(item);
					return list;
				}
			}
			if (type.IsEnum)
				return Enum.ToObject(type, value);
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
				return System.Convert.ChangeType(value, type);
			return value;
		}

		// Makes an instance of a (possibly private) nested serializable class and sets its fields: New(typeof(X), "Data", "m_a", 1, "m_b", 2)
		public static object New(Type owner, string nestedName, params object[] fieldValues)
		{
			Type type = owner.GetNestedType(nestedName, BindingFlags.Public | BindingFlags.NonPublic);
			// The true argument allows a non-public constructor.
			return Fill(Activator.CreateInstance(type, true), fieldValues);
		}

		// Sets pairs of field name, value on obj
		public static T Fill<T>(T obj, params object[] fieldValues)
		{
			// With an odd count, the last unpaired value is ignored.
			for (int i = 0; i + 1 < fieldValues.Length; i += 2)
				Set(obj, (string)fieldValues[i], fieldValues[i + 1]);
			return obj;
		}

		// A GameObject under parent (null: a root) with the given components
		public static GameObject Make(string name, Transform parent, params Type[] components)
		{
			var go = new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent, false);
			foreach (Type type in components)
				go.AddComponent(type);
			return go;
		}

		// Same, with a RectTransform (UI objects)
		public static GameObject MakeUI(string name, Transform parent, params Type[] components)
		{
			// Made with a RectTransform from the start, so it replaces the plain Transform.
			var go = new GameObject(name, typeof(RectTransform));
			if (parent != null)
				go.transform.SetParent(parent, false);
			foreach (Type type in components)
				go.AddComponent(type);
			return go;
		}

		public static T Add<T>(GameObject go, params object[] fieldValues) where T : Component
		{
			return Fill(go.AddComponent<T>(), fieldValues);
		}

		// A child object carrying one component, fields set
		public static T Child<T>(string name, Transform parent, params object[] fieldValues) where T : Component
		{
			return Add<T>(Make(name, parent), fieldValues);
		}

		// A UI Text object under parent
		public static UnityEngine.UI.Text Text(string name, Transform parent, string text)
		{
			var t = MakeUI(name, parent).AddComponent<UnityEngine.UI.Text>();
			t.text = text;
			return t;
		}

		// Blank art
		public static AudioClip Clip(string name, float seconds = 2f)
		{
			// Mono at 44100 samples a second: the default 2 s gives 88200 samples.
			return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
		}

		public static Sprite Sprite(string name)
		{
			var tex = new Texture2D(4, 4);
			// A 4x4 texture with a centred pivot; at the default 100 pixels a unit it is 0.04
			// units across.
			var sprite = UnityEngine.Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		public static AnimationClip Anim(string name, float length = 1f)
		{
			var clip = new AnimationClip();
			clip.name = name;
			clip.SetCurve("", typeof(SpriteRenderer), "m_Color.a", AnimationCurve.Linear(0f, 1f, length, 1f));   // opaque throughout: its last key sets the length
			return clip;
		}
	}
}

namespace Example
{
	// Scene-data helpers for the project's menu types (ListMenu, StateMachine, GuiTransitionLerp)
	public static class Ui
	{
		public class ItemDef
		{
			public string Name, Text, Description, Msg;
		}

		public class MenuDef
		{
			public GameObject Go;
			public ListMenu Menu;
		}

		// An item named `name` (the owner's enum member); OK sends msg, Left/Right send msg + "Left"/"Right"
		public static ItemDef Item(string name, string text, string description, string msg)
		{
			return new ItemDef { Name = name, Text = text, Description = description, Msg = msg };
		}

		// A ListMenu panel (built inactive: a state or the caller turns it on) whose items send their messages to owner
		// (null: the menu's own object)
		public static MenuDef Menu(string name, Transform parent, GameObject owner, params ItemDef[] items)
		{
			var go = Util.MakeUI(name, parent);
			// The panel is inactive before ListMenu is added, so ListMenu's Awake waits until the
			// panel is shown, after m_owner is set.
			go.SetActive(false);
			foreach (ItemDef def in items)
			{
				var itemGo = Util.MakeUI(def.Name, go.transform);
				var item = itemGo.AddComponent<ListMenuItemMain>();
				Util.Text("Text", itemGo.transform, def.Text);
				SetItem(item, def);
			}
			var menu = go.AddComponent<ListMenu>();
			if (owner != null)
				Util.Set(menu, "m_owner", owner);
			return new MenuDef { Go = go, Menu = menu };
		}

		static void SetItem(ListMenuItem item, ItemDef def)
		{
			// includeInactive is needed because the panel is still inactive here.
			Util.Fill(item, "m_text", item.GetComponentInChildren<UnityEngine.UI.Text>(true), "m_description", def.Description ?? "", "m_message", def.Msg ?? "");
		}

		// A StateMachine with the named states; a state's object (may be null) is shown while in it, the others' hidden
		public static StateMachine States(GameObject go, params (string name, GameObject obj)[] states)
		{
			var sm = go.AddComponent<StateMachine>();
			var names = new List<string>();
			var objects = new List<GameObject>();
			foreach (var state in states)
			{
				names.Add(state.name);
				objects.Add(state.obj);
			}
			// The two lists are parallel: state i shows objects[i].
			Util.Fill(sm, "m_states", names, "m_stateObjects", objects);
			return sm;
		}

		// A GuiTransitionLerp with position transitions: triples of (start, end, time)
		public static GuiTransitionLerp Lerp(GameObject go, params object[] startEndTime)
		{
			var data = new List<object>();
			// Only whole triples count; 9 arguments make 3 transitions, and a trailing incomplete
			// triple is dropped.
			for (int i = 0; i + 2 < startEndTime.Length; i += 3)
				data.Add(Util.New(typeof(GuiTransitionLerp), "TransitionData", "m_startPos", startEndTime[i], "m_endPos", startEndTime[i + 1], "m_time", startEndTime[i + 2]));
			return Util.Add<GuiTransitionLerp>(go, "m_data", data);
		}
	}
}
