/*
 * Resolves assembly load requests that the runtime cannot satisfy by loading DLLs embedded as
 * manifest resources of the executing assembly. Attach subscribes ResolveAssembly to
 * AppDomain.AssemblyResolve. Each request is checked in order against a cache of names that
 * already failed, then against assemblies already loaded in the domain, then against the static
 * maps from lowercase simple name to resource name. Resources ending in ".compressed" are inflated
 * with Deflate into memory. A matching pdb resource, when one is mapped, is loaded together with
 * the DLL.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache; ResolveAssembly touches the cache only while holding this lock.
        /// </summary>
        static object nullCacheLock;
        /// <summary>
        /// Full display names (as in ResolveEventArgs.Name) that could not be resolved from
        /// resources; only the keys matter, and every value stored is true.
        /// </summary>
        static Dictionary<string, bool> nullCache;
        /// <summary>
        /// Keyed by lowercase simple name, with the culture name as a prefix for satellite
        /// assemblies. For example, a request for "Common" looks up "common" and finds its
        /// compressed resource.
        /// </summary>
        static Dictionary<string, string> assemblyNames;
        /// <summary>
        /// Holds only the names that have embedded symbols; newtonsoft.json and nlog have no entry,
        /// so they load without a pdb.
        /// </summary>
        static Dictionary<string, string> symbolNames;

        /// <summary>
        /// Fills the maps before any resolve request can read them.
        /// </summary>
        static AssemblyLoader()
        {
            nullCacheLock = new object();
            nullCache = new Dictionary<string, bool>();
            assemblyNames = new Dictionary<string, string>();
            symbolNames = new Dictionary<string, string>();
            assemblyNames.Add("common", "costura.common.dll.compressed");
            symbolNames.Add("common", "costura.common.pdb.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("nlog", "costura.nlog.dll.compressed");
            assemblyNames.Add("serverconfigurationloader", "costura.serverconfigurationloader.dll.compressed");
            symbolNames.Add("serverconfigurationloader", "costura.serverconfigurationloader.pdb.compressed");
            assemblyNames.Add("system.diagnostics.diagnosticsource", "costura.system.diagnostics.diagnosticsource.dll.compressed");
        }

        static string CultureToString(CultureInfo culture)
        {
            // A null culture maps to "", which equals the invariant culture's Name, so neutral and
            // null cultures compare as the same.
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        /// <summary>
        /// Matches on simple name (ignoring case) and culture name only; version and public key
        /// token are not compared, so any loaded version satisfies the request. Returns null when
        /// nothing matches.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies in 81920-byte chunks until Read returns 0, which marks the end of the source.
        /// </summary>
        static void CopyTo(Stream source, Stream destination)
        {
            var array = new byte[81920];
            int count;
            while ((count = source.Read(array, 0, array.Length)) != 0)
            {
                destination.Write(array, 0, count);
            }
        }

        /// <summary>
        /// A ".compressed" resource is fully inflated into a MemoryStream rewound to 0, so the
        /// caller gets a seekable stream with a known Length, and the resource and deflate streams
        /// are disposed before returning. Any other name returns the raw resource stream.
        /// </summary>
        static Stream LoadStream(string fullName)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            if (fullName.EndsWith(".compressed"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullName))
                {
                    using (var deflateStream = new DeflateStream(stream, CompressionMode.Decompress))
                    {
                        var memStream = new MemoryStream();
                        CopyTo(deflateStream, memStream);
                        memStream.Position = 0;

                        return memStream;
                    }
                }
            }

            return executingAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the map has no entry for the name, which tells the caller the assembly
        /// is not embedded.
        /// </summary>
        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }
            return null;
        }

        /// <summary>
        /// Sizes the buffer from stream.Length, so it needs a stream whose length is known, such as
        /// the MemoryStream from LoadStream, and reads it with a single call.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // With no culture the key is just the lowercased name, e.g. "NLog" becomes "nlog";
            // with a culture it becomes "<culture>.<name>".
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                // No embedded entry: return null so ResolveAssembly can record the failure.
                if (stream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(stream);
            }

            // Symbols are optional; when absent the assembly is loaded from its bytes alone.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }
            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // The lock covers only the cache lookup, so the loading below is not serialized across
            // threads.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            // Parses the display name, e.g. "NLog, Version=..., Culture=neutral,
            // PublicKeyToken=...", into its parts.
            var requestedAssemblyName = new AssemblyName(e.Name);
            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (assembly == null)
            {
                // Recorded before the fallback below, so later requests for the same full name
                // return null at the top without searching again.
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }

                // This is a workaround to System.Xml.XmlSerializer.GenerateSerializer not taking into account already loaded assemblies
                // This behavior cause Xml Serialization to fail for dynamic assemblies
                // Adding support to a fall back to assembly load to allow for serialization of types in dynamic assemblies

                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    // For retargetable names only, a normal load is tried as a last resort, and
                    // its result is what gets returned.
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }
            return assembly;
        }

        /// <summary>
        /// 0 until the first Attach; Interlocked.Exchange sets it to 1 atomically, so the handler
        /// is subscribed at most once, even if calls overlap.
        /// </summary>
        static int isAttached;

        public static void Attach()
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
