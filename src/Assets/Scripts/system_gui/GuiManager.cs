/*
 * Keeps a stack of GuiStackItem instances under one canvas, kept in sort order, with the last
 * entry on top. Items are instantiated from named prefabs and inserted by sort order or beneath a
 * named item, and their canvas sibling index is kept in line with the stack. After each change,
 * UpdateFocus walks the stack from the top down to hand out focus. The manager survives scene
 * loads, and on unload it destroys items not marked to persist. Unlocked achievements are queued
 * and shown one GuiAchievement at a time from Update.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

//---------------------------------------------------------------
// A simple stack structure for storing gui objects
public class GuiManager : Singleton<GuiManager>
{
	[Tooltip("Items added here can be created by name in code using GuiManager.Get.Add('name'). Alternatively you can add with the prefab itself")]
    [SerializeField] private List<GuiStackItem> m_guiPrefabs;
    private List<GuiStackItem> m_guiStack = new List<GuiStackItem>();
    private List<AchievementData> m_queuedAchievements = new List<AchievementData>();
    private Canvas m_canvas;

	public bool GetHasFocus()
    {
		// True when any stacked item both takes focus and currently holds it.
		return m_guiStack.Exists(item => item.GetHasFocus() && item.GetTakesFocus());
    }

	public bool GetGameHasFocus()
    {
		// The game has focus only when no GUI item that takes focus is holding it; destroyed
		// (null) entries are ignored.
		return !m_guiStack.Exists(item => item != null && item.GetHasFocus() && item.GetTakesFocus());
    }

    public bool HasItem(string name)
    {
		return (m_guiStack.Exists(item => item != null && item.name == name));
    }

	public GuiStackItem Add(string prefabName, string name = null)
	{

		// The prefab is matched by GameObject name; if none matches, AddBelow receives null, logs
		// an error and returns null.
		return AddBelow( m_guiPrefabs.Find(item => item.gameObject.name == prefabName ), name, null );
	}

	public GuiStackItem Add(GuiStackItem prefab, string name = null)
	{
		return AddBelow( prefab, name, null );
	}

	public GuiStackItem AddBelow(string prefabName, string belowName)
    {
		return AddBelow( m_guiPrefabs.Find(item => item.gameObject.name == prefabName ), null, belowName );
    }

	public GuiStackItem AddBelow(string prefabName, string name, string belowName)
	{
		return AddBelow( m_guiPrefabs.Find(item => item.gameObject.name == prefabName ), name, belowName );
	}

	/// <summary>
	/// Creates the item under the canvas and inserts it into the stack. With no belowName, it goes
	/// by sort order; otherwise it goes just beneath the topmost item of that name, or on top if
	/// that name is not found.
	/// </summary>
	public GuiStackItem AddBelow(GuiStackItem prefab, string name, string belowName)
    {
		if(prefab == null)
		{
			Debug.LogError("Tried to create null GuiStackItem wth name " + name);
			return null;
		}

		// Instantiate and set to canvas
		if (m_canvas == null)
        {
			m_canvas = GetComponentInChildren<Canvas>();
        }
		// The instance name defaults to the prefab name. Remove, HasItem and GetGuiStackItem all
		// look items up by this name.
		if ( name == null )
		{
			name = prefab.name;
		}
        var go = GameObject.Instantiate( prefab.gameObject );
        go.transform.SetParent(m_canvas.transform, false);
        go.name = name;
		
		// Destroyed entries are purged first, so the name lookups and the sibling-index maths
		// below never touch a dead object.
		RemoveNullStackEntries();
		
		int index = 0;
		if(string.IsNullOrEmpty(belowName))
		{
			index = FindOrderIndex(prefab);
		}
		else
        {
			// Inserting at the found index pushes the named item up one slot, which places the new
			// item directly beneath it; -1 (not found) falls through to Add.
			index = m_guiStack.FindLastIndex( stackItem => stackItem.gameObject.name == belowName );
        }


		var guiItem = go.GetComponent<GuiStackItem>();
		if (index >= 0)
        {
            // The sibling index is computed before Insert, because it reads the entry at index-1,
            // which will end up directly below the new item.
            guiItem.GetComponent<RectTransform>().SetSiblingIndex( StackIndexToSiblingIndex(index) );

			// Insert to stack
			m_guiStack.Insert(index, guiItem);
		}
		else
		{
			// Add to stack
			m_guiStack.Add(guiItem);
        }


		UpdateFocus();
		return guiItem;
	}

	/// <summary>
	/// Only the topmost entry with this name is removed; an unknown name does nothing.
	/// </summary>
	public void Remove(string name)
	{
		RemoveNullStackEntries();

		int index = m_guiStack.FindLastIndex( stackItem => stackItem.gameObject.name == name);
		if (!m_guiStack.IsIndexValid(index))
			return;

		// Remove from scene
		GuiStackItem item = m_guiStack[index];
		m_guiStack.RemoveAt(index);
		GameObject.Destroy(item.gameObject);

		UpdateFocus();
	}

	public void Remove( GameObject guiObject )
	{
		RemoveNullStackEntries();

		int index = m_guiStack.FindLastIndex( stackItem => stackItem.gameObject == guiObject );
		if (!m_guiStack.IsIndexValid(index))
			return;

		// Remove from scene
		GuiStackItem item = m_guiStack[index];
		m_guiStack.RemoveAt(index);
		GameObject.Destroy(item.gameObject);

		UpdateFocus();
	}

	/// <summary>
	/// Stacks an already-existing item by sort order and reparents it under the canvas, keeping its
	/// world position. FindOrderIndex never returns -1, so the else branch is not reached.
	/// </summary>
	public void AddGuiStackInstance( GuiStackItem item )
	{
		RemoveNullStackEntries();

        int index = FindOrderIndex(item);
		item.transform.SetParent(m_canvas.transform, true);
		if(index >= 0)
        {
            item.transform.SetSiblingIndex( StackIndexToSiblingIndex(index) );
			m_guiStack.Insert( index, item );
        }
        else
        {
			m_guiStack.Add(item);
        }

		UpdateFocus();
	}

	/// <summary>
	/// Returns the topmost item with this name, or null.
	/// </summary>
	public GuiStackItem GetGuiStackItem(string name)
	{
		return m_guiStack.FindLast( stackItem => stackItem != null && stackItem.gameObject.name == name );
	}

	public Canvas GetCanvas()
	{
		return m_canvas;
	}
	
	public void ShowPrompt( string title, string description, string ok = null, System.Action onOk = null, string back = null, System.Action onBack = null )
	{
		GuiPrompt.Show(title.ToUpper(), description, ok, onOk, back, onBack);
	}

	/// <summary>
	/// Opens the pause menu only during a game or lobby, and never stacks a second "MenuPause".
	/// </summary>
	public void ShowPauseIfPossible()
	{
		if (Systems.Game != null || Systems.Lobby != null)
		{
			if (!HasItem("MenuPause"))
			{
				Add("MenuPause");
			}
		}
	}

	/// <summary>
	/// A duplicate manager destroys itself at once, so only the first survives scene loads. If no
	/// canvas is set, it falls back to the first Canvas found.
	/// </summary>
	void Awake()
    {
		// Ensure singleton
		if(m_instance != null)
        {
			DestroyImmediate(gameObject);
			return;
        }
        SetSingleton();

		// Keep on reloading scenes
		DontDestroyOnLoad(this);
		SceneManager.sceneUnloaded += OnSceneUnloaded;

		// Get a canvas reference if one wasnt assigned
		if (m_canvas == null )
        {
			m_canvas = FindObjectOfType<Canvas>();
        }
    }

	private void Start()
	{
		// Systems.Achievements must exist by the time Start runs.
		Systems.Achievements.CallbackOnUnlock += CallbackOnAchievementUnlocked;
	}

	/// <summary>
	/// Child objects without a GuiStackItem are destroyed as well. Items whose GetDontDestroyOnLoad
	/// returns true are kept in both the canvas and the stack.
	/// </summary>
	void OnSceneUnloaded( Scene scene )
    {
        if(m_canvas != null)
        {
			// Need to check if we should destroy this gui item and clean the stack when switching scenes
			for (int i = m_canvas.transform.childCount - 1; i >= 0; i--)
			{
				Transform child = m_canvas.transform.GetChild(i);
				if (child != null)
				{
					GuiStackItem item = child.GetComponent<GuiStackItem>();
					if (item == null || !item.GetDontDestroyOnLoad())
					{
						// Remove from gui
						m_guiStack.Remove(item);
						GameObject.Destroy(child.gameObject);
					}
				}
			}

			// Update the new focus
			UpdateFocus();
		}
	}

	private void Update()
	{
		// The queue is first-in first-out; the next achievement is shown only once no
		// "GuiAchievement" item remains.
		if(m_queuedAchievements.Count > 0 && GetGuiStackItem("GuiAchievement") == null )
		{
			GuiAchievement.Show(m_queuedAchievements[0], false);
			m_queuedAchievements.RemoveAt(0);
		}
	}

	private void UpdateFocus()
    {
		// We want to iterate through the stack in reverse
		// For each we want to call "GainGainFocus" if the item has focus and the focus was false
		bool foundFocus = false;
		// Walking from the top down, items above the first focus-taking item, and that item
		// itself, gain focus if they lack it. Items below it lose focus if they hold it.
		for(int i = m_guiStack.Count - 1; i >= 0 ; i--)
        {
			GuiStackItem item = m_guiStack[i];
			if(foundFocus == item.GetHasFocus())
            {
				if(foundFocus)
                {
					item.OnLoseFocus();
                }
				else
                {
					item.OnGainFocus();
				}
            }

			if(!foundFocus && item.GetTakesFocus())
			{
				foundFocus = true;
			}
        }
    }

	private void RemoveNullStackEntries()
	{
		// It's possible that the gui items were destroyed elsewhere, this lets us check for this
		m_guiStack.RemoveAll(item => item == null);
    }

	/// <summary>
	/// Returns the first slot whose sort order is higher, so equal orders stack on top of one
	/// another. For example, orders [0,0,5] with a new 0 give index 2; if no order is higher, it
	/// returns Count.
	/// </summary>
	private int FindOrderIndex(GuiStackItem item)
	{
		int index;
		for (index = 0; index < m_guiStack.Count; ++index)
		{
			if (item.GetSortOrder() < m_guiStack[index].GetSortOrder())
            {
				break;
            }
		}
		return index;
	}

	/// <summary>
	/// Index 0 maps to sibling 0; any other index maps to one past the sibling index of the stack
	/// item just below it.
	/// </summary>
	private int StackIndexToSiblingIndex(int index)
    {
		return index > 0 ? m_guiStack[index - 1].transform.GetSiblingIndex() + 1 : 0;
    }

	/// <summary>
	/// Achievements are queued only when Steam is not enabled and the debug data has not disabled
	/// the HUD.
	/// </summary>
	private void CallbackOnAchievementUnlocked(AchievementData achievement)
	{
		if( !SystemSteam.Enabled() && !SystemDebug.Data.m_hudDisabled)
		{
			m_queuedAchievements.Add(achievement);
		}
	}
}
