using System;

namespace Galvira.AppBase
{
	/// <summary>
	/// The platforms the app runs on, as flags: callers test App.Platform against a set of them.
	/// The two low bits stand for the desktops, which have local file access.
	/// </summary>
	[Flags]
	public enum AppPlatform
	{
		Desktop = 0x0003,
		Android = 0x0004,
		iOS = 0x0008,
		AllSmartDevices = Android | iOS,
	}

	/// <summary>
	/// The kind of device: a tablet has a smallest screen width of 600dp or more.
	/// </summary>
	public enum AppDeviceType
	{
		Mobile,
		Tablet,
	}

	/// <summary>
	/// Style of a message or action button; BotMessageTheme draws Normal, Information, Warning,
	/// Success, Error and Branding, the other names stand for one of these.
	/// </summary>
	public enum AppThemeMessageStyle
	{
		Normal = 0,
		Information,
		Warning,
		Success,
		Error,
		Branding,

		Neutral = Normal,
		Subtle = Normal,
		BasicMessage = Normal,
		Confirm = Success,
		Affirmative = Success,
		Notice = Warning,
		InfoMessage = Information,
		SuccessMessage = Success,
		WarningMessage = Warning,
		ErrorMessage = Error,
		MarketingMessage = Branding,
	}
}
