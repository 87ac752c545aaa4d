using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using KellermanSoftware.Caching.CacheProviders;

namespace KellermanSoftware.Caching
{
    /// <summary>
    ///     The members of the .NET StorageProvider that the Windows Phone copy (061) lacks and its
    ///     callers use: the field the file and isolated storage providers size entries with (051),
    ///     the Ninja provider's cache map, GetCacheKey and the assembly and class fill (003's old
    ///     StorageProvider) and ValidateLoad (054's checks, with 003's message).
    /// </summary>
    public abstract partial class StorageProvider
    {
        /// <summary>
        ///     The serialized size of a CacheInfo, measured once by the providers that need it
        /// </summary>
        internal long? _cachInfoBytes;

        /// <summary>
        ///     The map of cache guids to Ninja record ids (NinjaDbProCacheProvider)
        /// </summary>
        internal CacheMapping _cacheMapping;

        /// <summary>
        ///     The message ValidateLoad throws: {0} the missing value, {1} the provider
        /// </summary>
        private const string ExceptionValidateLoad = "The cache information for {0} is missing in {1}. The cache is corrupt; clear it.";

        /// <summary>
        ///     Reads the class name out of a key built by GetCacheKey
        /// </summary>
        private static readonly Regex _cacheKeyRegex = new Regex(@"^ASSEMBLY=.*?, .*?, CLASS=(?<Class>.*?), METHOD=");

        /// <summary>
        ///     Generate a unique cache key for the given parameters
        /// </summary>
        /// <param name="list">Array of objects used to set the cache parameters</param>
        /// <returns>Unique cache key</returns>
        public string GetCacheKey(params object[] list)
        {
            string returnValue = GetParameterList(list);
            string cacheKey;

            //Examine the calling code and create a cache key based on the code and the paramaters sent in
            StackTrace t = new StackTrace(true);
            MethodBase m = t.GetFrame(StackLevel).GetMethod();

            StringBuilder sbParameters = new StringBuilder(256);

            ParameterInfo[] pList = m.GetParameters();

            //Build list of function parms
            for (int x = 0; x < pList.Length; x++)
            {
                sbParameters.Append(pList[x].Name);
                if (x < pList.Length - 1) sbParameters.Append(" AND ");
            }

            if (m.ReflectedType == null)
            {
                cacheKey = String.Format("METHOD={0},PARAMETERS=[{1}],{2}",
                    new object[] { m.Name, sbParameters, returnValue });
            }
            else
            {
                cacheKey = String.Format("ASSEMBLY={0}, {1}, CLASS={2}, METHOD={3}, PARAMETERS=[{4}],{5}",
                m.ReflectedType.Assembly.GetName().Name,
                m.ReflectedType.Assembly.GetName().Version,
                m.ReflectedType.Name,
                m.Name,
                sbParameters, returnValue);
            }

            return cacheKey;
        }

        private string GetParameterList(params object[] list)
        {
            StringBuilder s = new StringBuilder(256);

            //Optionally add the current parameter list
            foreach (object o in list)
            {
                if (o == null)
                {
                    s.Append("NULL");
                }
                else if (o == DBNull.Value)
                {
                    s.Append("DBNULL");
                }
                else
                {
                    try
                    {
                        s.Append(o.ToString());
                    }
                    catch
                    {
                        s.Append("NONSTRING");
                    }

                    s.Append(" AND ");
                }
            }

            return Util.TakeOffEnd(s.ToString(), " AND ");
        }

        /// <summary>
        ///     Fill the assembly name and version from the cached type and the class from a key made
        ///     by GetCacheKey, and remember the newest version seen of each assembly
        /// </summary>
        private void FillAssemblyNameAndVersion(CacheInfo info, Type objectType)
        {
            Match m = _assemblyRegex.Match(objectType.AssemblyQualifiedName ?? string.Empty);

            if (m.Success)
            {
                info.AssemblyName = m.Groups[2].Value.Substring(m.Groups[2].Value.LastIndexOf(',') + 1).Trim();
                info.AssemblyVersion = new Version(m.Groups[3].Value);
            }

            Match k = _cacheKeyRegex.Match(info.CacheKey);
            info.ClassName = k.Success ? k.Groups["Class"].Value : string.Empty;

            if (!string.IsNullOrEmpty(info.AssemblyName))
            {
                lock (_locker)
                {
                    if (_assemblyVersions.ContainsKey(info.AssemblyName))
                    {
                        if (_assemblyVersions[info.AssemblyName] < info.AssemblyVersion)
                            _assemblyVersions[info.AssemblyName] = info.AssemblyVersion;
                    }
                    else
                        _assemblyVersions.Add(info.AssemblyName, info.AssemblyVersion);
                }
            }
        }

        /// <summary>
        /// Does validation on a data load to prevent errors in the future
        /// </summary>
        /// <param name="info"></param>
        private void ValidateLoad(CacheInfo info)
        {
            if (info == null)
                return;

            if (info.BytesUsed == 0)
                throw new Exception(string.Format(ExceptionValidateLoad, "BytesUsed", GetType().Name));

            if (info.CacheGuid == null)
                throw new Exception(string.Format(ExceptionValidateLoad, "CacheGuid", GetType().Name));

            if (info.CacheKey == null)
                throw new Exception(string.Format(ExceptionValidateLoad, "CacheKey", GetType().Name));

            if (info.CreateDate == DateTime.MinValue)
                throw new Exception(string.Format(ExceptionValidateLoad, "CreateDate", GetType().Name));

            if (info.LastUsed == DateTime.MinValue)
                throw new Exception(string.Format(ExceptionValidateLoad, "LastUsed", GetType().Name));

            if (!info.Expiration.HasValue)
                throw new Exception(string.Format(ExceptionValidateLoad, "Expiration", GetType().Name));

            if (!info.ExpirationDate.HasValue)
                throw new Exception(string.Format(ExceptionValidateLoad, "ExpirationDate", GetType().Name));

            if (!info.ExpirationMinutes.HasValue)
                throw new Exception(string.Format(ExceptionValidateLoad, "ExpirationMinutes", GetType().Name));

            if (info.ObjectType == null)
                throw new Exception(string.Format(ExceptionValidateLoad, "ObjectType", GetType().Name));
        }
    }
}
