// Stand-in for the Android platform (Mono.Android, AndroidX, Material): namespaces the app names in `using`
// directives only. Each holds one internal marker type so that the namespace exists.
namespace Android.Text.Method { internal static class NamespaceMarker { } }
namespace Java.Text { internal static class NamespaceMarker { } }
namespace Android.Renderscripts { internal static class NamespaceMarker { } }
namespace Android.Preferences { internal static class NamespaceMarker { } }
namespace Android.Database { internal static class NamespaceMarker { } }
namespace AndroidX.AppCompat.Graphics.Drawable { internal static class NamespaceMarker { } }
namespace AndroidX.Core.App { internal static class NamespaceMarker { } }
namespace Google.Android.Material.FloatingActionButton { internal static class NamespaceMarker { } }
namespace Google.Android.Material.TextView { internal static class NamespaceMarker { } }
namespace Google.Android.Material.TextField { internal static class NamespaceMarker { } }
namespace Google.Android.Material.Button { internal static class NamespaceMarker { } }
