using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneNia.Utilities
{
	internal class ThreadUtils
	{
		/// <summary>
		/// Executes an Action on a background thread with a delay.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="delayInMilliseconds">Delay.</param>
		public static void ExecuteOnBackgroundSearchThreadWithDelay(Action action, int delayInMilliseconds = 0)
		{
			Task.Run (() => {
				if (0 < delayInMilliseconds) {
					// SpinUntil with a predicate that is always false simply waits out the full
					// timeout, holding a thread-pool thread for the whole delay.
					SpinWait.SpinUntil(() => false, delayInMilliseconds);
				}

				action.Invoke();

				// The returned value is discarded because the task itself is never returned or
				// awaited.
				return true;
			});
		}

		/// <summary>
		/// Executes an Action on the MAIN thread with a delay.  (This is good for making sure you 
		/// allow the UI to be drawn once and finished before you invoke your action back on the 
		/// main thread)
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="delayInMilliseconds">Delay.</param>
		public static void ExecuteOnMainThreadWithDelay(Action action, int delayInMilliseconds = 0)
		{
			// The wait happens off the calling thread, so the UI keeps drawing during the delay
			// before the action is queued.
			if (0 < delayInMilliseconds) {
				Task.Delay(delayInMilliseconds).ContinueWith(t => Device.BeginInvokeOnMainThread(action));
				return;
			}
			Device.BeginInvokeOnMainThread(action);
		}

		/// <summary>
		/// Executes an Action on the MAIN thread with a WAIT.  This action executes NON blocking
		/// and THEN it waits.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="waitInMilliseconds">Wait.</param>
		public static void ExecuteOnMainThreadWithWait(Action action, int waitInMilliseconds = 0)
		{
			// The action is only queued here. The wait that follows blocks the caller, so the
			// action cannot run during it if the caller is the UI thread.
			Device.BeginInvokeOnMainThread(action);
			if (0 < waitInMilliseconds) {
				SpinWait.SpinUntil(() => false, waitInMilliseconds);
			}
		}

		/// <summary>
		/// Executes an Action on a background thread with a delay.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="delayInMilliseconds">Delay.</param>
		public static void ExecuteOnBackgroundThreadWithDelay(Action action, int delayInMilliseconds = 0)
		{
			// The task is not returned, so any exception thrown by the action goes unobserved.
			Task.Run(() => {
				if (0 < delayInMilliseconds) {
					SpinWait.SpinUntil(() => false, delayInMilliseconds);
				}

				action.Invoke();
			});
		}

		/// <summary>
		/// Executes an Action on a background thread with a delay and returns a task.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="delayInMilliseconds">Delay.</param>
		public static Task ExecuteOnBackgroundTaskWithDelay(Action action, int delayInMilliseconds = 0)
		{
			// The returned task completes after the delay and the action, and it carries any
			// exception the action throws.
			return Task.Run(() => {
				if (0 < delayInMilliseconds) {
					SpinWait.SpinUntil(() => false, delayInMilliseconds);
				}

				action.Invoke();
			});
		}

		/// <summary>
		/// Executes an Action on a background thread with a delay and cancellationToken.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="delayInMilliseconds">Delay.</param>
		public static CancellationTokenSource ExecuteOnBackgroundThreadWithDelayAndCancellationToken(Action<CancellationToken> action, int delayInMilliseconds = 0)
		{
			var cancel = new CancellationTokenSource();
			CancellationToken token = cancel.Token;

			// The token only stops a start that has not begun yet. Once running, the delay ignores
			// it and the action must check the token itself.
			Task.Run(() => {
				if (0 < delayInMilliseconds) {
					SpinWait.SpinUntil(() => false, delayInMilliseconds);
				}

				action.Invoke(token);
			}, token);
			return cancel;
		}

		/// <summary>
		/// Executes an Action on a background thread with a wait.  This mean it first executes the
		/// code and then waits.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="waitInMilliseconds">Wait.</param>
		public static void ExecuteOnBackgroundThreadWithWait(Action action, int waitInMilliseconds = 0)
		{
			Task.Run(() => {
				action.Invoke();

				if (0 < waitInMilliseconds) {
					SpinWait.SpinUntil(() => false, waitInMilliseconds);
				}
			});
		}

		/// <summary>
		/// Executes an Action on a background thread with a wait and a cancellation token.  This mean it first executes the
		/// code and then waits.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="waitInMilliseconds">Wait.</param>
		public static CancellationTokenSource ExecuteOnBackgroundThreadWithWaitAndCancellationToken(Action<CancellationToken> action, int waitInMilliseconds = 0)
		{
			var cancel = new CancellationTokenSource();
			CancellationToken token = cancel.Token;

			// As above, cancelling after the start does not cut the trailing wait short; only the
			// action can respond to the token.
			Task.Run(() => {
				action.Invoke(token);

				if (0 < waitInMilliseconds) {
					SpinWait.SpinUntil(() => false, waitInMilliseconds);
				}
			}, token);
			return cancel;
		}
	}
}
