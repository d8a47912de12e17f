// Stand-in types for namespaces the project only imports (one type each, so its using directives
// compile); nothing calls them.
namespace Java.Net { public class HttpURLConnection : Java.Lang.Object { } }
namespace Java.Security { public class KeyStore : Java.Lang.Object { } }
namespace Java.Security.Cert { public class CertificateFactory : Java.Lang.Object { } }
namespace Javax.Net.Ssl { public class SSLContext : Java.Lang.Object { } }
namespace Android.App.Job { public class JobScheduler : Java.Lang.Object { } }
namespace Android.Media { public class MediaPlayer : Java.Lang.Object { } }
namespace Android.Views.Animations { public class Animation : Java.Lang.Object { } }
namespace Android.Graphics.Drawables.Shapes { public class Shape : Java.Lang.Object { } }
namespace Android.Text.Method { public class LinkMovementMethod : Java.Lang.Object { } }
namespace Android.Text.Style { public class URLSpan : Java.Lang.Object { } }
namespace Android.Support.V7.Widget.Helper { public class ItemTouchHelper : Java.Lang.Object { } }
