/*
 * Shows a prompt with a title, a description and up to two buttons. Show gives each instance a
 * unique name, so prompts with the same title can coexist and Remove(name) closes only this one.
 * Update reads input only while the prompt has focus and at least 0.5 s have passed since
 * Initialise or OnGainFocus. When a button is pressed, it runs that button's callback and then
 * removes the prompt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuiPrompt : GuiStackItem
{
    [SerializeField] private Text m_textTitle;
    [SerializeField] private Text m_textDescription;
    [SerializeField] private Text m_textOk;
    [SerializeField] private Text m_textBack;
    [SerializeField] private GameObject m_groupOk;
    [SerializeField] private GameObject m_groupBack;
    private System.Action m_onOk;
    private System.Action m_onBack;
	private float m_timer = 0;

	private static int m_promptNextId = 0;

	public static GuiPrompt Show(string title, string description, string ok = null, System.Action onOk = null, string back = null, System.Action onBack = null)
	{
        // The counter is pre-incremented, so the first "QUIT" prompt is named "QUIT1" and the next
        // "QUIT2".
        GuiPrompt gui = Systems.Gui.Add("GuiPrompt", title + (++m_promptNextId) )as GuiPrompt;

		gui.Initialise(title, description, ok, onOk, back, onBack);
		return gui;
	}

	/// <summary>
	/// Does nothing while Systems.Active is false.
	/// </summary>
	public void Hide()
	{
		if (Systems.Active)
		{
			Systems.Gui.Remove(gameObject);
		}
	}

    void Initialise(string title, string description, string ok = null, System.Action onOk = null, string back = null, System.Action onBack = null)
    {
        m_textTitle.text = title.ToUpper();
        m_textDescription.text = description;
        // A null or empty label hides its button group, and Update then ignores that button's
        // input.
        m_groupOk.SetActive(!string.IsNullOrEmpty(ok));
        m_groupBack.SetActive(!string.IsNullOrEmpty(back));

        m_onOk = onOk;
        m_onBack = onBack;
        if (ok != null) ok = ok.ToUpper();
        if (back != null) back = back.ToUpper();
        m_textOk.text = ok;
        m_textBack.text = back;

		m_timer = 0;

        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    private void Update()
    {
        if(!GetHasFocus())
        {
            return;
        }

		m_timer += Time.deltaTime;
		// The timer restarts in both Initialise and OnGainFocus, so presses during the first half
		// second are ignored.
		if ( m_timer < 0.5f )
		{
			return;
		}

		// Process input
		if (m_groupOk.activeSelf && SystemInput.GetMenuInputDown(eInputButton.MenuOk))
        {
			if (m_onOk != null)
            {
				m_onOk();
            }
            // The callback runs before removal. If OK and Back both fire in one frame, both
            // callbacks run, and the second Remove finds no entry and does nothing.
            Systems.Gui.Remove(name);
        }

        if (m_groupBack.activeSelf && SystemInput.GetMenuInputDown(eInputButton.MenuBack))
        {
			if (m_onBack != null)
            {
                m_onBack();
            }
            Systems.Gui.Remove(name);
        }
    }

	public override void OnGainFocus()
	{
		base.OnGainFocus();
		m_timer = 0;
	}
}
