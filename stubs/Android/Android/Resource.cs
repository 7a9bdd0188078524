// Stand-in for the Android platform: the framework's own resources (android.R) and Manifest permissions.
namespace Android
{
	public sealed partial class Resource
	{
		public sealed class Id
		{
			public const int Background = 0x01020000;
			public const int Checkbox = 0x01020001;
			public const int Content = 0x01020002;
			public const int Edit = 0x01020003;
			public const int Empty = 0x01020004;
			public const int Hint = 0x01020005;
			public const int Icon = 0x01020006;
			public const int Icon1 = 0x01020007;
			public const int Icon2 = 0x01020008;
			public const int Input = 0x01020009;
			public const int List = 0x0102000a;
			public const int Message = 0x0102000b;
			public const int Primary = 0x0102000c;
			public const int Progress = 0x0102000d;
			public const int Summary = 0x01020010;
			public const int Tabcontent = 0x01020011;
			public const int Text1 = 0x01020014;
			public const int Text2 = 0x01020015;
			public const int text1 = Text1;
			public const int text2 = Text2;
			public const int Title = 0x01020016;
			public const int Toggle = 0x01020017;
			public const int WidgetFrame = 0x01020018;
			public const int Button1 = 0x01020019;
			public const int Button2 = 0x0102001a;
			public const int Button3 = 0x0102001b;
			public const int Custom = 0x0102002b;
			public const int Home = 0x0102002c;
			public const int SelectAll = 0x0102001f;
			public const int Copy = 0x01020021;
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
			public const int TextColorPrimary = 0x01010036;
			public const int TextColorSecondary = 0x01010038;
			public const int StateFocused = 0x0101009c;
			public const int StateEnabled = 0x0101009e;
			public const int StateChecked = 0x010100a0;
			public const int StateSelected = 0x010100a1;
			public const int StatePressed = 0x010100a7;
			public const int SpinnerStyle = 0x01010081;
			public const int ListChoiceIndicatorSingle = 0x0101021a;
			public const int ListChoiceIndicatorMultiple = 0x0101021b;
			public const int AlertDialogIcon = 0x01010355;
			public const int ActionButtonStyle = 0x010102d8;
			public const int SelectableItemBackground = 0x0101030e;
			public const int ColorPrimary = 0x01010433;
			public const int ColorPrimaryDark = 0x01010434;
			public const int ColorAccent = 0x01010435;
			public const int ColorControlNormal = 0x01010429;
			public const int ColorBackground = 0x01010031;
			public const int TextSize = 0x01010095;
			public const int TextColor = 0x01010098;
		}

		public sealed class Drawable
		{
			public const int CheckboxOffBackground = 0x01080000;
			public const int CheckboxOnBackground = 0x01080001;
			public const int IcDialogAlert = 0x01080027;
			public const int IcDialogInfo = 0x01080029;
			public const int IcMenuDelete = 0x0108003c;
			public const int IcMenuAdd = 0x0108002b;
			public const int IcMenuEdit = 0x0108003e;
			public const int IcMenuSearch = 0x0108004f;
			public const int IcMenuShare = 0x01080051;
			public const int StatNotifyError = 0x0108008a;
		}

		public sealed class Color
		{
			public const int Black = 0x0106000c;
			public const int DarkerGray = 0x01060000;
			public const int Transparent = 0x0106000d;
			public const int White = 0x0106000b;
		}

		public sealed class Style
		{
			public const int ThemeMaterialLight = 0x01030237;
			public const int ThemeMaterialLightDialogAlert = 0x01030240;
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
			public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
			public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
			public const string Camera = "android.permission.CAMERA";
			public const string Internet = "android.permission.INTERNET";
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
			public const string UseBiometric = "android.permission.USE_BIOMETRIC";
			public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
			public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
			public const string Vibrate = "android.permission.VIBRATE";
		}
	}
}
