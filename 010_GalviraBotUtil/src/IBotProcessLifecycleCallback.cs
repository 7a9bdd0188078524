namespace Galvira.BotUtil
{
	/// <summary>
	/// Receives the app-wide foreground and background changes from BotProcessLifecycleTracker.
	/// </summary>
	public interface IBotProcessLifecycleCallback
	{
		void AppWillEnterForeground();
		void AppDidEnterBackground();
	}
}
