/*
 * Contract for one wizard page: it asks the host to move back, forward, finish or focus the next
 * button by raising events, exposes its result, button text and extra buttons, and answers whether
 * moving back or forward is allowed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    public interface IWizardSlide
	{
		event EventHandler RequestPreviousSlide;

		event EventHandler RequestNextSlide;

		event EventHandler RequestFinishWizard;

		event EventHandler RequestNextButtonFocus;

		string KeyId { get; set; }

		string NextButtonText { get; }

		object Result { get; }

		List<Button> ExtraButtons { get; }

		void SlideLoaded();

		void SlideUnLoaded();

		bool CanNavigatePreviousSlide();

		bool CanNavigateNextSlide();
	}
}
