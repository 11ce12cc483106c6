/*
 * Declares two contracts: a wizard page whose running work reports progress and can be aborted,
 * and a check that decides per process whether waiting for it is needed.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector
{
	namespace wizard
	{
		namespace classes
		{
			public interface IAbortableWizardPage : Common.IWizardPage
			{
				event Constants.OnProgressHandler ProgressChange;
				void AbortProcess();
				bool IsAborted { get; }
				/// <summary>
				/// Held as a WeakReference, so a page does not keep its wizard alive.
				/// </summary>
				WeakReference ParentWizard { set; get; }					
			}
		}

		namespace ProcessWatch
		{
			/// <summary>
			///  Interface to check whether a watched process should really be waited for.
			/// </summary>
			public interface IActiveProcessChecker
			{
				bool CheckProcess(System.Diagnostics.Process process);
			}
		}
	}
}
