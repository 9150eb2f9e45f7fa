/*
 * Runs a tutorial as an ordered array of step components, with only the current step active. Each
 * update first checks the current step for failure, which jumps to its failIndex. Otherwise the
 * step runs and PassCheck says how far to advance, and running past the last step marks the
 * tutorial finished.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using NGPT;

public class UITutorial : ManualBehaviour
{
	public int stepCount
	{
		get
		{
			return this.tutorialSteps.Length;
		}
	}

	public UITutorialStep currentStep
	{
		get
		{
			if (this.stepIndex < 0 || this.stepIndex >= this.tutorialSteps.Length)
			{
				return null;
			}
			return this.tutorialSteps[this.stepIndex];
		}
	}

	public bool finished { get; private set; }

	public void StepBegin(int index)
	{
		if (this.currentStep != null)
		{
			this.currentStep.gameObject.SetActive(false);
		}
		// Any out-of-range index, including a failIndex or pass offset that leaves the array,
		// closes the tutorial.
		if (index >= 0 && index < this.tutorialSteps.Length)
		{
			this.stepIndex = index;
			this.currentStep.gameObject.SetActive(true);
			this.currentStep.OnBegin();
		}
		else
		{
			this._Close();
		}
	}

	protected override void _OnOpen()
	{
		this.finished = false;
		this.Begin();
	}

	protected override void _OnClose()
	{
		UITutorialStep[] array = this.tutorialSteps;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].gameObject.SetActive(false);
		}
		this.stepIndex = -1;
	}

	protected override void _OnUpdate()
	{
		UITutorialStep currentStep = this.currentStep;
		if (currentStep == null)
		{
			return;
		}
		if (currentStep.FailCheck())
		{
			currentStep.OnFail();
			this.StepBegin(currentStep.failIndex);
			return;
		}
		currentStep.OnUpdate();
		// 0 means stay on this step; any other value is an offset, so 1 goes to the next step and
		// 2 skips one.
		int num = currentStep.PassCheck();
		if (num != 0)
		{
			currentStep.OnPass(num);
			int num2 = this.stepIndex + num;
			if (num2 >= this.stepCount)
			{
				this.Finish();
				return;
			}
			this.StepBegin(num2);
		}
	}

	public void Begin()
	{
		this.StepBegin(0);
	}

	/// <summary>
	/// Unlike _OnClose, this sets finished and leaves the tutorial open, so the manager keeps
	/// showing its completion text.
	/// </summary>
	public void Finish()
	{
		UITutorialStep[] array = this.tutorialSteps;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].gameObject.SetActive(false);
		}
		this.stepIndex = -1;
		this.finished = true;
	}

	public Sprite tutorialIcon;

	public string tutorialName;

	public UITutorialStep[] tutorialSteps;

	[NonSerialized]
	public int stepIndex = -1;
}
