// Stand-in for the Android platform: the framework's own resources (android.R) and Manifest permissions.
namespace Android
{
	public sealed partial class Resource
	{
		public sealed class Id
		{
			public const int Checkbox = 0x01020001;
			public const int Content = 0x01020002;
			public const int Empty = 0x01020004;
			public const int Icon = 0x01020006;
			public const int Icon1 = 0x01020007;
			public const int Icon2 = 0x01020008;
			public const int List = 0x0102000a;
			public const int Message = 0x0102000b;
			public const int Text1 = 0x01020014;
			public const int Text2 = 0x01020015;
			public const int text1 = Text1;
			public const int text2 = Text2;
			public const int Title = 0x01020016;
			public const int Button1 = 0x01020019;
			public const int Button2 = 0x0102001a;
			public const int Button3 = 0x0102001b;
			public const int Custom = 0x0102002b;
			public const int Home = 0x0102002c;
		}

		public sealed class Layout
		{
			public const int ActivityListItem = 0x01090000;
			public const int SimpleListItem1 = 0x01090003;
			public const int SimpleListItem2 = 0x01090004;
			public const int SimpleListItemChecked = 0x01090005;
			public const int SimpleListItemSingleChoice = 0x0109000f;
			public const int SimpleListItemMultipleChoice = 0x01090010;
			public const int SimpleSpinnerItem = 0x01090008;
			public const int SimpleSpinnerDropDownItem = 0x01090009;
			public const int SimpleDropDownItem1Line = 0x0109000a;
			public const int SelectDialogItem = 0x01090011;
			public const int SelectDialogSingleChoice = 0x01090012;
			public const int SelectDialogMultiChoice = 0x01090013;
		}

		public sealed class String
		{
			public const int Cancel = 0x01040000;
			public const int Copy = 0x01040001;
			public const int No = 0x01040009;
			public const int Ok = 0x0104000a;
			public const int Unknownname = 0x0104000e;
			public const int Yes = 0x01040013;
			public const int DialogAlertTitle = 0x01040014;
		}

		public sealed class Attribute
		{
			public const int TextColorSecondary = 0x01010038;
			public const int StateFocused = 0x0101009c;
			public const int StateEnabled = 0x0101009e;
			public const int StateChecked = 0x010100a0;
			public const int StateSelected = 0x010100a1;
			public const int StatePressed = 0x010100a7;
			public const int SpinnerStyle = 0x01010081;
			public const int ListChoiceIndicatorMultiple = 0x0101021b;
			public const int AlertDialogIcon = 0x01010355;
			public const int ActionButtonStyle = 0x010102d8;
			public const int ColorPrimary = 0x01010433;
			public const int ColorAccent = 0x01010435;
			public const int ColorControlNormal = 0x01010429;
		}

		public sealed class Drawable
		{
			public const int CheckboxOffBackground = 0x01080000;
			public const int CheckboxOnBackground = 0x01080001;
		}

		public sealed class Color
		{
			public const int Black = 0x0106000c;
			public const int DarkerGray = 0x01060000;
			public const int Transparent = 0x0106000d;
			public const int White = 0x0106000b;
		}
	}

	public sealed partial class Manifest
	{
		public sealed class Permission
		{
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string Bluetooth = "android.permission.BLUETOOTH";
			public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
			public const string Camera = "android.permission.CAMERA";
			public const string UseBiometric = "android.permission.USE_BIOMETRIC";
			public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
		}
	}
}
