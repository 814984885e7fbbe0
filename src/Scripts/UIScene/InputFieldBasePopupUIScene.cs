using System;
using Chimera.UI;
using TMPro;
using UnityEngine;

public class InputFieldBasePopupUIScene : BaseUIScene
{
	[SerializeField]
	private TextMeshProUGUI m_inputText;

	private string m_input = string.Empty;
	private bool m_inputActive;
	private bool m_inputChanged;
	private bool m_inputChangedThisFrame;

	protected string Input
	{
		get { return m_input; }
	}

	protected bool InputActive
	{
		get { return m_inputActive; }
	}

	protected bool InputChanged
	{
		get { return m_inputChanged; }
	}

	protected Action DoneCallback { get; set; }

	protected int MaxLength { get; set; }

	protected virtual void Update()
	{
		m_inputChanged = m_inputChangedThisFrame;
		m_inputChangedThisFrame = false;
	}

	protected void Initialize(string defaultInput)
	{
		m_inputActive = true;
		m_inputChanged = false;
		m_inputChangedThisFrame = false;
		SetInput(defaultInput);
	}

	public void OnInputValueChanged(string input)
	{
		if (!m_inputActive)
		{
			return;
		}

		SetInput(input);
		m_inputChangedThisFrame = true;
	}

	public void OnInputDone()
	{
		if (m_inputActive && DoneCallback != null)
		{
			DoneCallback();
		}
	}

	protected void CloseKeyboard()
	{
		m_inputActive = false;
	}

	private void SetInput(string input)
	{
		m_input = input ?? string.Empty;
		if (MaxLength > 0 && m_input.Length > MaxLength)
		{
			m_input = m_input.Substring(0, MaxLength);
		}

		if (m_inputText != null)
		{
			m_inputText.text = m_input;
		}
	}
}
