// Stand-in for the outside library Pwp.Utils (not available here): only the member BO calls.
using System;
using System.IO;

namespace Pwp.Utils.Configuration
{
    public static class BaseConfiguration
    {
        /// <summary>Folder z bibliotekami aplikacji (bin/ aplikacji WWW, folder wyjściowy testów).</summary>
        public static string BinPath => Path.GetDirectoryName(new Uri(typeof(BaseConfiguration).Assembly.CodeBase).LocalPath);
    }
}
