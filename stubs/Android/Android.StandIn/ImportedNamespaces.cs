// Stand-in for the Android platform: namespaces the app imports (using lines) without calling anything in them.
// Each holds one internal marker so that the namespace exists.
namespace Android.Animation { internal static class NamespaceMarker { } }
namespace Android.Annotation { internal static class NamespaceMarker { } }
namespace Android.Print { internal static class NamespaceMarker { } }
namespace Android.Renderscripts { internal static class NamespaceMarker { } }
namespace Android.Service.Voice { internal static class NamespaceMarker { } }
namespace Android.Telephony { internal static class NamespaceMarker { } }
namespace Android.Text.Format { internal static class NamespaceMarker { } }
namespace Android.Text.Util { internal static class NamespaceMarker { } }
namespace Android.Transitions { internal static class NamespaceMarker { } }
namespace Android.Views.Animations { internal static class NamespaceMarker { } }
namespace Android.Webkit { internal static class NamespaceMarker { } }
namespace Java.Net { internal static class NamespaceMarker { } }
namespace Java.Nio { internal static class NamespaceMarker { } }
namespace Java.Nio.Channels { internal static class NamespaceMarker { } }
namespace Java.Util.Concurrent { internal static class NamespaceMarker { } }
namespace Android.Hardware.Input { internal static class NamespaceMarker { } }
namespace Android.Hardware.Usb { internal static class NamespaceMarker { } }
namespace AndroidX.AppCompat.Widget { }
