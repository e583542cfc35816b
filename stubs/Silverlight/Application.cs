// Stand-in for Silverlight's Application (System.Windows): the running app, the plug-in host it was loaded
// from, its Startup with the plug-in's initParams, its root visual, and parts read out of a zip package.
namespace System.Windows
{
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Windows.Interop;
    using System.Windows.Resources;

    public class Application
    {
        private FrameworkElement rootVisual;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public event EventHandler<StartupEventArgs> Startup;

        /// <summary>
        /// Gets or sets the root of the app's element tree; once set, the tree is loaded.
        /// </summary>
        public FrameworkElement RootVisual
        {
            get { return this.rootVisual; }
            set
            {
                this.rootVisual = value;
                value.Load();
            }
        }

        /// <summary>
        /// Raises Startup, as the plug-in does once the app is loaded.
        /// </summary>
        public void Start(IDictionary<string, string> initParams)
        {
            if (this.Startup != null)
                this.Startup(this, new StartupEventArgs { InitParams = initParams });
        }

        /// <summary>
        /// Reads the part at uriResource out of the zip package; null when the package has no such part.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(StreamResourceInfo zipPackageStreamResourceInfo, Uri uriResource)
        {
            using (ZipArchive package = new ZipArchive(zipPackageStreamResourceInfo.Stream, ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = package.GetEntry(uriResource.OriginalString.TrimStart('/'));
                if (entry == null)
                    return null;
                MemoryStream part = new MemoryStream();
                using (Stream stream = entry.Open())
                    stream.CopyTo(part);
                part.Position = 0;
                return new StreamResourceInfo(part, null);
            }
        }
    }

    public class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; internal set; }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        /// <summary>
        /// Gets or sets the address of the xap the app was loaded from.
        /// </summary>
        public Uri Source { get; set; }
    }
}

namespace System.Windows.Resources
{
    using System.IO;

    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            this.Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}
