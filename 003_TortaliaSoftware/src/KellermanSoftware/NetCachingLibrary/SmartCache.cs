using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Text;
using System.Text.RegularExpressions;

using System.Reflection;
using System.Diagnostics;
using System.IO;
using KellermanSoftware.NetCachingLibrary.CacheProviders;
using KellermanSoftware.Common;
using KellermanSoftware.Licensing;


namespace KellermanSoftware.NetCachingLibrary
{
	/// <summary>
	/// A two level cache that includes a primary cache (in memory) and an optional secondary cache 
	/// </summary>
	public sealed class SmartCache : IDisposable
	{
		#region Public Properties/Static Properties/Events/Static Events

		/// <summary>
		/// Returns true if either primary or secondary are busy
		/// </summary>
		public bool IsBusy
		{
			// Only the secondary store can report busy; the primary is never consulted, so this is
			// always false when no secondary is configured.
			get 
			{
				if (this.Secondary == null)
					return false;

				// An async provider's own busy flag takes precedence over the scavenge flag when a
				// provider implements both interfaces.
				if (this.Secondary is IAsyncProvider)
					return (this.Secondary as IAsyncProvider).IsBusy;

				if (this.Secondary is IScavenge)
					return ((IScavenge)this.Secondary).IsBusy;

				return false;
			}
		}

		/// <summary>
		/// By default throw exceptions to the calling code.  If this is false exceptions are just logged
		/// </summary>
		public bool ThrowExceptions { get; set; }

		/// <summary>
		/// Items are first stored in the primary cache
		/// </summary>
		public BaseCacheProvider Primary { get; private set; }

		/// <summary>
		/// The optional secondary cache if primary misses
		/// </summary>
		public BaseCacheProvider Secondary { get; private set; }

		private SmartConfig _config;

		/// <summary>
		/// The configuration for how the smart cache will operate
		/// </summary>
		public SmartConfig Config
		{
			get
			{
				return _config;

			}
			set
			{
				// Validation runs before assignment, so a null config or a config without a
				// primary cache never replaces the current one.
				VerifyConfig(value);
				_config = value;
			}
		}

		/// <summary>
		/// A cache item that should not expire 
		/// </summary>
		public static DateTimeOffset InfiniteAbsoluteExpiration
		{
			get
			{
				return BaseCacheProvider.InfiniteAbsoluteExpiration;
			}
		}

		/// <summary>
		/// A cache item that does not use sliding expirations
		/// </summary>
		public static TimeSpan NoSlidingExpiration
		{
			get
			{
				return BaseCacheProvider.NoSlidingExpiration;
			}
		}
		#endregion

		#region Publics
		/// <summary>
		/// Create a SmartCache Instance using the config object
		/// </summary>
		/// <param name="config">A configuration object that holds the desired configuration values for the cache object</param>
		public SmartCache(SmartConfig config)
		{
			// Config must be set before CheckLicense, which reads the user name and license key
			// from it.
			this.Config = config;

			// A failed license check throws here, before Primary and Secondary are assigned, so no
			// usable instance is produced.
			CheckLicense();

			this.Primary = this.Config.PrimaryCache;
			this.Secondary = this.Config.SecondaryCache;
			// Exceptions propagate by default; callers must turn this off explicitly to get
			// logged-and-swallowed behaviour.
			this.ThrowExceptions = true;
		}

		/// <summary>
		/// Enable logging to a file for debugging purposes
		/// </summary>
		/// <param name="filePath">The path of the log file</param>
		/// <returns>True if successful</returns>
		public bool EnableLogging(string filePath)
		{
			try
			{
				// Logger settings are static, so enabling logging on one cache instance affects
				// every instance in the process.
				Logger.FilePath = filePath;
				Logger.LogFile = true;

				Logger.Log("Starting to log to file " + DateTime.Now.ToString());

				return true;
			}
			catch
			{
				// If the first write fails, file logging is switched back off so later calls do
				// not keep failing on the same path.
				Logger.LogFile = false;
				return false;
			}
		}

		/// <summary>
		/// Enable logging to a console for debugging purposes
		/// </summary>
		/// <returns>True if successful</returns>
		public bool EnableLogging()
		{
			try
			{
				Logger.LogConsole = true;

                Logger.Log("Starting to log to console " + DateTime.Now.ToString());

				return true;
			}
			catch
			{
				Logger.LogConsole = false;
				return false;
			}
		}

		/// <summary>
		/// Enable logging to a memory stream for debugging purposes
		/// </summary>
		/// <param name="memStream"></param>
		/// <returns></returns>
		public bool EnableLogging(ref MemoryStream memStream)
		{
			try
			{
				Logger.LogMemory = true;
				// The caller's stream is shared with the logger; writes start at offset zero,
				// overwriting any existing content in it.
				Logger.MemStream = memStream;
				Logger.LogMemoryOffset = 0;

				Logger.Log("Starting to log to memory. " + DateTime.Now.ToString());

				return true;
			}
			catch (Exception)
			{
				Logger.LogMemory = false;
				return false;
			}
		}

		/// <summary>
		/// Disable logging
		/// </summary>
		/// <returns></returns>
		public bool DisableLogging()
		{
			Logger.LogFile = false;
			Logger.LogMemory = false;
			Logger.LogConsole = false;
			Logger.LogCustom = false;

			return true;
		}

		/// <summary>
		/// Clear the log file
		/// </summary>
		/// <param name="filePath">The log file path</param>
		/// <returns>True if successful</returns>
		public bool ClearLog(string filePath)
		{
			try
			{
				System.IO.File.Delete(filePath);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Clear the log file
		/// </summary>
		/// <returns>True if successful</returns>
		public bool ClearLog(ref MemoryStream memStream)
		{
			try
			{
				// The caller's variable is replaced by a fresh stream through the ref parameter;
				// the old stream is left to the caller and is no longer written to.
				memStream = new MemoryStream();
				Logger.MemStream = memStream;
				Logger.LogMemoryOffset = 0;

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns a DateTimeOffset representing the end of the last day of the current month
		/// </summary>
		/// <returns></returns>
		public DateTimeOffset GetLastDayOfMonth()
		{
			return new DateTimeOffset(DateUtil.EndOfDay(DateUtil.LastDayOfMonth(DateTime.Now)));
		}

		/// <summary>
		/// Returns a DateTimeOffset representing the end of today
		/// </summary>
		/// <returns></returns>
		public DateTimeOffset GetEndOfDay()
		{
			return new DateTimeOffset(DateUtil.EndOfDay(DateTime.Now));
		}

		/// <summary>
		/// Returns a DateTimeOffset representing the end of the last day of the current week
		/// </summary>
		/// <returns></returns>
		public DateTimeOffset GetLastDayOfWeek()
		{
			return new DateTimeOffset(DateUtil.EndOfDay(DateUtil.LastDayOfWeek(DateTime.Now)));
		}

		/// <summary>
		/// Builds a cache key.  Use this if you want to create a more complex key such as dictionaries, etc
		/// </summary>
		/// <param name="list">The parameters to build a key</param>
		/// <returns>A cache key</returns>
		public string BuildCacheKey(params object[] list)
		{
			return GetParameterList(list);
		}


		/// <summary>
		/// Build a cache key using reflection to pull out parameters automatically.
		/// </summary>
		/// <param name="baseName">The first part of the key</param>
		/// <param name="parms">The object collection to iterate and pull out values from</param>
		/// <returns>A cache key</returns>
		public string BuildCacheKeyWithReflection(string baseName, Dictionary<string, object> parms)
		{
			return string.Format("{0}({1}|{2})", GetReflectionInfo(), baseName, DictionaryToString(parms));
		}


		/// <summary>
		/// Build a cache key is the database.method name
		/// </summary>
		/// <param name="baseName">The first part of the key</param>
		/// <param name="parms">The object collection to iterate and pull out values from</param>
		/// <returns>A cache key</returns>
		public string BuildCacheKey(string baseName, Dictionary<string, object> parms)
		{
			return string.Format("({0}|{1})", baseName, DictionaryToString(parms));
		}

		/// <summary>
		/// Build a cache key from a dictionary
		/// </summary>
		/// <param name="parms">The dictionary to iterate</param>
		/// <returns>A string key</returns>
		public string BuildCacheKey(Dictionary<string, object> parms)
		{
			return DictionaryToString(parms);
		}

		private string DictionaryToString(Dictionary<string, object> parms)
		{
			StringBuilder sb = new StringBuilder();

			//Build the key
			foreach (KeyValuePair<string, object> kVP in parms)
			{
				// Entries appear in dictionary enumeration order, so two dictionaries with the
				// same pairs added in a different order can produce different keys. Values use
				// ToString, so objects without an override all render as their type name.
				sb.AppendFormat("{0}:{1},", kVP.Key, kVP.Value);
			}

			// Removes the single trailing comma; an empty dictionary yields an empty string.
			return StringUtil.TakeOffEnd(sb.ToString(), ",");
		}

		/// <summary>
		/// Build a cache key is the database.method name
		/// </summary>
		/// <param name="parms">The object collection to iterate and pull out values from</param>
		/// <returns>A cache key</returns>
		public string BuildCacheKeyWithReflection(Dictionary<string, object> parms)
		{
			return string.Format("{0}({1})", GetReflectionInfo(), DictionaryToString(parms));
		}

		/// <summary>
		/// Build a cache key is the database.method name
		/// </summary>
		/// <param name="list">The optional parameters</param>
		/// <returns>A cache key</returns>
		public string BuildCacheKeyWithReflection(params object[] list)
		{
			//Parameters to method
			string parms = GetParameterList(list);

			// The parameter values come before the method signature here, unlike the dictionary
			// overloads where the signature comes first.
			return string.Format("{0}({1})", parms, GetReflectionInfo());
		}

		private string GetReflectionInfo()
		{
			string result;

			StackTrace st = new StackTrace(true);
			// Frame 0 is this method and frame 1 is the public BuildCacheKeyWithReflection
			// overload, so frame 2 is the caller whose signature becomes part of the key. Adding
			// another wrapper layer would shift this index.
			StackFrame sf = st.GetFrame(2);

			MethodBase m = sf.GetMethod();

			StringBuilder sbParameters = new StringBuilder(256);
			ParameterInfo[] parms = m.GetParameters();

			for (int i = 0; i < parms.Length; i++)
			{
				// Only parameter names are used, not their values, so every call from the same
				// method gives the same prefix; values must come from the dictionary or list.
				sbParameters.Append(parms[i].Name);
				if (i < parms.Length - 1)
					sbParameters.Append(",");
			}

			if (m.ReflectedType == null)
			{
				result = String.Format("{0}[{1}]", m.Name, sbParameters);
			}
			else
			{
				// Includes the assembly version, so keys change when the calling assembly is
				// rebuilt with a new version and earlier cached entries are no longer found.
				result = String.Format("{0}[{1}]{2}.{3}[{4}]", m.ReflectedType.Assembly.GetName().Name, m.ReflectedType.Assembly.GetName().Version, m.ReflectedType.Name, m.Name, sbParameters);
			}

			return result;
		}

		/// <summary>
		/// Insert a value in cache if it does not exist.  If it does exist then just return it.  The event or adds to cache
		/// would be similar to the SQL "upsert" command that first checks for existance
		/// </summary>
		/// <typeparam name="T">The type of object </typeparam>
		/// <param name="key">The cache key </param>
		/// <param name="value">The value to cache</param>
		/// <param name="absoluteExpiration">The absolute expiration to cache</param>
		/// <param name="regionName">The cache region</param>
		public bool Add<T>(string key, T value, DateTimeOffset absoluteExpiration, string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();

			try
			{
				// The primary reports whether the key was absent and the value was added; only then
				// is the secondary written.
				var added = this.Primary.Add<T>(key, value, absoluteExpiration, regionName);

				// The secondary uses Set rather than AddOrGetExisting, so an existing secondary
				// entry for the key is overwritten.
				if (added && this.Secondary != null)
					this.Secondary.Set<T>(key, value, absoluteExpiration, regionName);

				// True means the value was newly added; false means the key already existed in the
				// primary, or an error was swallowed.
				return added;
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;

				return false;
			}
		}

		/// <summary>
		/// Insert a value in cache if it does not exist.  Insert a new value in cache if it does not exist.  If it does exist then just return it.  The event or adds to cache
		/// would be similar to the SQL "upsert" command that first checks for existance
		/// </summary>
		/// <typeparam name="T">The type of object </typeparam>
		/// <param name="item">A CacheItem from System.Runtime. Caching</param>
		/// <param name="policy">A CacheItemPolicy from System.Runtime. Caching</param>
		public bool Add<T>(CacheItem item, CacheItemPolicy policy)
		{
			CheckDisposed();
			try
			{
				var result = this.Primary.AddOrGetExisting(item.Key, item.Value, policy, item.RegionName);

				if (result == null && this.Secondary != null)
					this.Secondary.Set(item.Key, item.Value, policy, item.RegionName);

				return result == null;
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;

				return false;
			}
		}
		/// <summary>
		/// Insert a value in cache if it does not exist.  The event or adds to cache
		/// would be similar to the SQL "upsert" command that first checks for existance
		/// </summary>
		/// <typeparam name="T">The type of object </typeparam>
		/// <param name="key">The cache key </param>
		/// <param name="value">The value to cache</param>
		/// <param name="policy">The cache item policy that dictates the expiration, etc</param>
		/// <param name="regionName">The cache region</param>
		public bool Add<T>(string key, T value, CacheItemPolicy policy, string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();
			try
			{
				var added = this.Primary.Add<T>(key, value, policy, regionName);

				if (added && this.Secondary != null)
					this.Secondary.Set<T>(key, value, policy, regionName);

				return added;
			}
			catch (Exception ex)
			{
				Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;

				return false;
			}
		}


		/// <summary>
		/// Insert a value in cache if it does not exist.  If it does exist then just return it.  The event or adds to cache
		/// would be similar to the SQL "upsert" command that first checks for existance
		/// </summary>
		/// <typeparam name="T">The type of object </typeparam>
		/// <param name="key">The cache key </param>
		/// <param name="value">The value to cache</param>
		/// <param name="absoluteExpiration">The absolute expiration to cache</param>
		/// <param name="regionName">The cache region</param>
		public T AddOrGetExisting<T>(string key, T value, DateTimeOffset absoluteExpiration, string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();

			// This reads primary then secondary and then writes both; the check and the write are
			// separate calls, so two concurrent callers can both see a miss and both write.
			var item = Get<T>(key, regionName);

			// For value types a default compares as non-null, so presence is confirmed with
			// Contains before it is returned as found.
			if (item != null && Contains(key, regionName))
				return item;
			else
				Set<T>(key, value, absoluteExpiration, regionName);

			// Returns default(T) after a successful insert, matching the "null means added"
			// convention.
			return default(T);
		}

		/// <summary>
		/// Insert a value in cache if it does not exist.  Insert a new value in cache if it does not exist.  If it does exist then just return it.  The event or adds to cache
		/// would be similar to the SQL "upsert" command that first checks for existance
		/// </summary>
		/// <typeparam name="T">The type of object </typeparam>
		/// <param name="item">A CacheItem from System.Runtime. Caching</param>
		/// <param name="policy">A CacheItemPolicy from System.Runtime. Caching</param>
		public CacheItem AddOrGetExisting<T>(CacheItem item, CacheItemPolicy policy)
		{
			CheckDisposed();

			//Check if item is in cache
			var result = Get<T>(item.Key, item.RegionName);

			if (result != null && Contains(item.Key, item.RegionName))
				return new CacheItem(item.Key, result, item.RegionName);
			else
				Set<T>(item, policy);

			// Null signals that the item was not present and has now been stored.
			return null;
		}

		/// <summary>
		/// Insert a value in cache if it does not exist.  If it does exist then just return it.  The event or adds to cache
		/// would be similar to the SQL "upsert" command that first checks for existance
		/// </summary>
		/// <typeparam name="T">The type of object </typeparam>
		/// <param name="key">The cache key </param>
		/// <param name="value">The value to cache</param>
		/// <param name="policy">The cache item policy that dictates the expiration, etc</param>
		/// <param name="regionName">The cache region</param>
		public T AddOrGetExisting<T>(string key, T value, CacheItemPolicy policy, string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();

			var item = Get<T>(key, regionName);
			if (item != null && Contains(key, regionName))
				return item;
			else
				Set<T>(key, value, policy, regionName);

			return default(T);
		}

		/// <summary>
		/// Clear all key/value pairs in the cache
		/// </summary>
		public void ClearAll()
		{
			CheckDisposed();
			try
			{
				Primary.ClearAll();

				if (Secondary != null)
					Secondary.ClearAll();
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;
			}
		}

		/// <summary>
		/// Clear all key/value pairs in a region
		/// </summary>
		/// <param name="regionName">The cache region</param>
		public void ClearRegion(string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();
			VerifyRegion(regionName);
			try
			{
				Primary.ClearRegion(regionName);

				if (Secondary != null)
					Secondary.ClearRegion(regionName);
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;
			}
		}
		/// <summary>
		/// Returns true if key exists anywhere in the cache
		/// </summary>
		/// <param name="key">The cache key</param>
		/// <param name="regionName">The cache region</param>
		/// <returns>True if key exists</returns>
		public bool Contains(string key, string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();

			if (string.IsNullOrEmpty(key))
				throw new ArgumentNullException("key");

			VerifyRegion(regionName);

			try
			{
				// A hit in the primary short-circuits; the secondary is queried only on a primary
				// miss.
				if (Primary.Contains(key, regionName))
					return true;

				if (Secondary != null)
					return Secondary.Contains(key, regionName);
			}
			catch (Exception ex)
			{
				Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;
			}

			return false;
		}

		/// <summary>
		/// Insert a value in cache if it does not exist.  The event or adds to cache
		/// would be similar to the SQL "upsert" command that first checks for existance
		/// </summary>
		/// <typeparam name="T">The type of object</typeparam>
		/// <param name="key">The cache key</param>
		/// <param name="region">The cache region</param>
		/// <param name="value">The value to cache</param>
		/// <returns>Null if successful or the existing object if already exists</returns>
		public T AddOrGetExisting<T>(string key, T value, string region = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();

			if (string.IsNullOrEmpty(key))
				throw new ArgumentNullException("key");

			VerifyRegion(region);

			SmartParms parms = new SmartParms();
			parms.Key = key;
			parms.Region = region;
			// Expirations come from the config defaults, counted from now: with the defaults the
			// primary copy lasts 20 minutes and the secondary 1440 minutes.
			parms.PrimaryExpiration = new CacheItemPolicy
			{
				AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(Config.DefaultPrimaryExpirationInMinutes)
			};
			parms.SecondaryExpiration = new CacheItemPolicy
			{
				AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(Config.DefaultSecondaryExpirationInMinutes)
			};

			return AddOrGetExisting(parms, value);
		}



		/// <summary>
		/// Get an item from the cache.  If the item does not exist the method is executed and the result is not null the 
		/// result is added to the cache and then fetched.
		/// </summary>
		/// <typeparam name="T">The object type to return.</typeparam>
		/// <param name="key">The cache key.</param>
		/// <param name="serviceFunction">The function to call if the item is not in the cache.</param>
		/// <param name="serviceParms">The parameters to pass to the serviceFunction.</param>
		/// <param name="regionName">The cache region</param>
		/// <returns>The cached object</returns>
		public T Get<T>(string key, Func<Dictionary<string, object>, T> serviceFunction, Dictionary<string, object> serviceParms, string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();

			SmartParms parms = new SmartParms();
			parms.Key = key;
			parms.Region = regionName;
			// Uses the provider's own DefaultExpirationInMinutes, not the SmartConfig defaults
			// that other overloads use.
			parms.PrimaryExpiration.AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(Primary.DefaultExpirationInMinutes);
			parms.PrimaryExpiration.SlidingExpiration = SmartCache.NoSlidingExpiration;

			// Without a secondary, SecondaryExpiration keeps the empty policy from the SmartParms
			// constructor; it is not used in that case.
			if (this.Secondary != null)
			{
				//Prime secondary cache
				parms.SecondaryExpiration.AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(Secondary.DefaultExpirationInMinutes);
				parms.SecondaryExpiration.SlidingExpiration = SmartCache.NoSlidingExpiration;
			}

			return Get<T>(parms, serviceFunction, serviceParms);
		}

		/// <summary>
		/// Get an item from the cache.  If the item does not exist the method is executed and the result is not null the 
		/// result is added to the cache and then fetched.
		/// </summary>
		/// <typeparam name="T">The type of item to return.</typeparam>
		/// <param name="parms">The parameters that indicate how the item should be cached.</param>
		/// <param name="serviceFunction">The function to call if the item is not in the cache.</param>
		/// <param name="serviceParms">The parameters to pass to the serviceFunction.</param>
		/// <returns>The cached object</returns>
		public T Get<T>(SmartParms parms, Func<Dictionary<string, object>, T> serviceFunction, Dictionary<string, object> serviceParms)
		{
			CheckDisposed();
			try
			{
				//Get from Primary
				var result = Primary.Get<T>(parms.Key, parms.Region);
				// For a value type T a default compares as non-null, so presence is confirmed with
				// Contains before it counts as a hit.
				if (result != null && Primary.Contains(parms.Key, parms.Region))
					return result;

				//Get from secondary cache if it exists
				if (this.Secondary != null)
				{
					var secResult = this.Secondary.Get<T>(parms.Key, parms.Region);

					if (secResult != null && this.Secondary.Contains(parms.Key, parms.Region))
					{
						// A secondary hit is copied back into the primary so the next read is
						// served from memory.
						this.Primary.Set<T>(parms.Key, secResult, parms.PrimaryExpiration, parms.Region);
						return secResult;
					}
				}

				//Get from service function 
				var serviceResult = serviceFunction.Invoke(serviceParms);

				//Cache the object for next time
				Primary.Set<T>(parms.Key, serviceResult, parms.PrimaryExpiration, parms.Region);

				if (this.Secondary != null)
					this.Secondary.Set<T>(parms.Key, serviceResult, parms.SecondaryExpiration, parms.Region);

				return serviceResult;

			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;
			}
			// Reached only when an exception was swallowed with ThrowExceptions off; the caller
			// cannot tell this apart from a cached default.
			return default(T);
		}

		/// <summary>
		/// Insert a value in cache if it does not exist.  The event or adds to cache
		/// would be similar to the SQL "upsert" command that first checks for existance
		/// </summary>
		/// <typeparam name="T">The type of object to cache.</typeparam>
		/// <param name="parms">The parameters that indicate how the item should be cached.</param>
		/// <param name="value">The item to cache.</param>
		/// <returns>Null if successful or the existing object if already exists</returns>
		public T AddOrGetExisting<T>(SmartParms parms, T value)
		{
			CheckDisposed();

			if (string.IsNullOrEmpty(parms.Key))
				throw new ArgumentNullException("parms.key");

			VerifyRegion(parms.Region);

			try
			{
				// Unlike Get, this tries to add to the primary first and returns an existing
				// primary value without touching the secondary.
				if (!Primary.Add(parms.Key, value, parms.PrimaryExpiration, parms.Region))
					return Primary.Get<T>(parms.Key, parms.Region);

				//Get from secondary cache if it exists
				if (this.Secondary != null)
				{
					// Reached only after the primary add succeeded, so the value is already in the
					// primary when the secondary is checked.
					if (!this.Secondary.Add(parms.Key, value, parms.SecondaryExpiration, parms.Region))
					{
						var secResult = this.Secondary.Get<T>(parms.Key, parms.Region);

						// When the secondary already held a value, the primary is overwritten with
						// that existing value so both levels hold the same data.
						this.Primary.Set(parms.Key, secResult, parms.PrimaryExpiration, parms.Region);

						return secResult;
					}
				}
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;
			}

			// Also reached after a successful add to both levels, so default(T) means either
			// "added" or "error swallowed".
			return default(T);
		}

		/// <summary>
		/// Get an item from cache
		/// </summary>
		/// <typeparam name="T">An item from cache or null</typeparam>
		/// <param name="key">The cache key</param>
		/// <param name="regionName">The cache region</param>
		public T Get<T>(string key, string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();

			if (string.IsNullOrEmpty(key))
				throw new ArgumentNullException("key");

			VerifyRegion(regionName);

			try
			{
				//Get from Primary
				var result = Primary.Get<T>(key, regionName);
				if (result != null && Primary.Contains(key, regionName))
					return result;

				//Get from secondary cache if it exists
				if (this.Secondary != null)
				{
					var secResult = this.Secondary.Get<T>(key, regionName);
					if (secResult != null && this.Secondary.Contains(key, regionName))
					{
						// A value promoted from the secondary gets a fresh primary lifetime from
						// the config default, not the remaining lifetime it had in the secondary.
						CacheItemPolicy policy = new CacheItemPolicy()
						{
							AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(this.Config.DefaultPrimaryExpirationInMinutes)
						};


						this.Primary.Set<T>(key, secResult, policy, regionName);

						return secResult;
					}
				}
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;
			}

			return default(T);
		}

		/// <summary>
		/// Attempts to get an item from cache.  If it fails it returns null
		/// </summary>
		/// <typeparam name="T">An item from cache or null</typeparam>
		/// <param name="key">The cache key</param>
		/// <param name="regionName">The cache region</param>
		/// <returns>The object if it exists</returns>
		public CacheItem GetCacheItem<T>(string key, string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();

			if (string.IsNullOrEmpty(key))
				throw new ArgumentNullException("key");

			VerifyRegion(regionName);

			try
			{
				//Get from Primary
				T result = Primary.Get<T>(key, regionName);
				if (result != null && Primary.Contains(key, regionName))
					return new CacheItem(key, result, regionName);

				//Get from secondary cache if it exists
				if (this.Secondary != null)
				{
					T secResult = Secondary.Get<T>(key, regionName);
					if (secResult != null && Secondary.Contains(key, regionName))
					{
						CacheItemPolicy policy = new CacheItemPolicy()
						{
							AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(Config.DefaultPrimaryExpirationInMinutes)
						};

						Primary.Set<T>(key, secResult, policy, regionName);

						return new CacheItem(key, secResult, regionName);
					}
				}
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;
			}

			return null;
		}

		/// <summary>
		/// Insert or update an item into the cache with the configuration's default expiration 
		/// </summary>
		/// <typeparam name="T">An item from cache or null</typeparam>
		/// <param name="key">The cache key</param>
		/// <param name="value">The value to cache</param>
		/// <param name="regionName">The cache region</param>
		public void Set<T>(string key, T value, string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();

			if (string.IsNullOrEmpty(key))
				throw new ArgumentNullException("key");

			VerifyRegion(regionName);

			try
			{
				// Each level gets its own lifetime counted from now, e.g. with defaults 20 minutes
				// in the primary and 1440 in the secondary.
				CacheItemPolicy primaryPolicy = new CacheItemPolicy()
				{
					AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(Config.DefaultPrimaryExpirationInMinutes)
				};

				Primary.Set<T>(key, value, primaryPolicy, regionName);

				if (this.Secondary != null)
				{
					CacheItemPolicy secondPolicy = new CacheItemPolicy()
					{
						AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(Config.DefaultSecondaryExpirationInMinutes)
					};

					this.Secondary.Set<T>(key, value, secondPolicy, regionName);
				}
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;
			}
		}

		/// <summary>
		/// Insert a value in cache
		/// </summary>
		/// <typeparam name="T">The object type to cache</typeparam>
		/// <param name="item">A CacheItem from System.Runtime. Caching</param>
		/// <param name="policy">A CacheItemPolicy from System.Runtime. Caching</param>
		public void Set<T>(CacheItem item, CacheItemPolicy policy)
		{
			CheckDisposed();
			try
			{
				// The cast fails with InvalidCastException when item.Value is not a T; with
				// ThrowExceptions off this is only logged.
				this.Primary.Set<T>(item.Key, (T)item.Value, policy, item.RegionName);

				// The same policy object is passed to both levels, so the secondary gets the
				// primary's expiration here.
				if (this.Secondary != null)
					this.Secondary.Set<T>(item.Key, (T)item.Value, policy, item.RegionName);

			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;
			}
		}

		/// <summary>
		/// Insert a value in cache
		/// </summary>
		/// <typeparam name="T">The object type to cache</typeparam>
		/// <param name="key">The cache key</param>
		/// <param name="value">The value to cache</param>
		/// <param name="policy">The item policy</param>
		/// <param name="regionName">The cache region</param>
		public void Set<T>(string key, T value, CacheItemPolicy policy, string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			// This overload does no key or region validation of its own before delegating.
			Set<T>(new CacheItem(key, value, regionName), policy);
		}

		/// <summary>
		/// Insert a value in cache
		/// </summary>
		/// <typeparam name="T">The object type to cache</typeparam>
		/// <param name="parms">A wrapper for all of the parameters to insert a value in the cache</param>
		/// <param name="value">The value to cache</param>
		public void Set<T>(SmartParms parms, T value)
		{
			CheckDisposed();

			if (string.IsNullOrEmpty(parms.Key))
				throw new ArgumentNullException("parms.key");

			VerifyRegion(parms.Region);

			try
			{
				this.Primary.Set<T>(parms.Key, value, parms.PrimaryExpiration, parms.Region);

				if (this.Secondary != null)
					this.Secondary.Set<T>(parms.Key, value, parms.SecondaryExpiration, parms.Region);
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;
			}
		}

		/// <summary>
		/// Insert a value into the cache
		/// </summary>
		/// <typeparam name="T">An item from cache or null</typeparam>
		/// <param name="key">The cache key</param>
		/// <param name="value">The value to insert</param>
		/// <param name="absoluteExpiration">The absolute expiration date</param>
		/// <param name="regionName">The cache region</param>
		public void Set<T>(string key, T value, DateTimeOffset absoluteExpiration, string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();

			try
			{
				// This overload skips key and region validation; invalid input surfaces from the
				// provider instead.
				Primary.Set<T>(key, value, absoluteExpiration, regionName);

				if (this.Secondary != null)
					this.Secondary.Set<T>(key, value, absoluteExpiration, regionName);

			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;

			}
		}

		/// <summary>
		/// Remove an object from cache given the key
		/// </summary>
		/// <typeparam name="T">The object type</typeparam>
		/// <param name="key">The cache key</param>
		/// <param name="regionName">The cache region</param>
		/// <returns>The object that was removed</returns>
		public T Remove<T>(string key, string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();

			try
			{
				if (string.IsNullOrEmpty(key))
					throw new ArgumentNullException("key");

				VerifyRegion(regionName);

				// The primary is removed first so a failure in the secondary still leaves the fast
				// level cleared.
				T result = Primary.Remove<T>(key, regionName);

				//Try removing from secondary while returning ouput of primary
				if (this.Secondary != null)
				{
					T secondaryResult = Secondary.Remove<T>(key, regionName);

					// The secondary's removed value is preferred when non-null; otherwise the
					// primary's is returned.
					if (secondaryResult != null)
						return secondaryResult;
				}

				return result;
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;
			}
			return default(T);
		}

		/// <summary>
		/// Get the count of items in the cache
		/// </summary>
		/// <returns></returns>
		public long GetTotalPrimaryCount()
		{
			CheckDisposed();

			try
			{
				return Primary.GetTotalCount();
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;

				return 0;
			}
		}

		/// <summary>
		/// Get the count of items in the cache
		/// </summary>
		/// <returns></returns>
		public long GetPrimaryCount(string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();
			VerifyRegion(regionName);
			try
			{
				return Primary.GetCount(regionName);
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;

				return 0;
			}
		}

		/// <summary>
		/// Get the count of items in the cache
		/// </summary>
		/// <returns></returns>
		public long GetSecondaryCount(string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();
			VerifyRegion(regionName);
			try
			{
				if (Secondary == null)
					return 0;

				return Secondary.GetCount(regionName);
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;

				return 0;
			}
		}

		/// <summary>
		/// Get the count of items in the cache
		/// </summary>
		/// <returns></returns>
		public long GetSecondaryTotalCount()
		{
			CheckDisposed();

			try
			{
				if (Secondary == null)
					return 0;

				return Secondary.GetTotalCount();
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;

				return 0;
			}
		}

		/// <summary>
		/// Get the keys in the cache
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> GetPrimaryCacheKeys(string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();
			VerifyRegion(regionName);
			try
			{
				return Primary.GetKeys(regionName);
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;

				return new List<string>();
			}
		}

		/// <summary>
		/// Get the keys in the cache
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> GetSecondaryCacheKeys(string regionName = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			CheckDisposed();
			VerifyRegion(regionName);
			try
			{
				if (Secondary == null)
					return new List<string>();

				return Secondary.GetKeys(regionName);
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;

				return new List<string>();
			}
		}


		/// <summary>
		/// Get the regions in the cache
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> GetPrimaryRegions()
		{
			CheckDisposed();
			try
			{
				return Primary.GetRegions();
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;

				return new List<string>();
			}
		}

		/// <summary>
		/// Get the regions in the cache
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> GetSecondaryRegions()
		{
			CheckDisposed();
			try
			{
				if (Secondary == null)
					return new List<string>();

				return Secondary.GetRegions();
			}
			catch (Exception ex)
			{
                Logger.Log(ex.ToString());

				if (this.ThrowExceptions)
					throw;

				return new List<string>();
			}
		}
		#endregion

		#region IDisposable Members

		private bool _isDisposed = false;

		/// <summary>
		/// Dispose of the object in memory
		/// </summary>
		public void Dispose()
		{
			if (!_isDisposed)
			{
				// The flag is set before disposing the providers, so a provider throwing during
				// Dispose does not cause a second attempt on the next call.
				_isDisposed = true;

				if (Primary != null)
					Primary.Dispose();

				if (Secondary != null)
					Secondary.Dispose();
			}
		}

		#endregion


		   
		#region ClearBy Functions 

        /// <summary>
        /// A wrapper for Wildcard expressions that uses the Common library's WildcardToRegex function and the RegEx class to compare against keys
        /// </summary>
        /// <param name="wildcardPattern">A wildcard pattern such as *blue*</param>
        /// <param name="region">The cache region</param>
        public void ClearByWildCard(string wildcardPattern, string region = CacheProviders.BaseCacheProvider.DefaultRegion)
        {
            // Region is passed through unchanged; only keys are matched against the pattern.
            ClearByRegex(KellermanSoftware.Common.Util.WildcardToRegex(wildcardPattern), region);
        }

		/// <summary>
		/// Clear all key/value pairs in the cache based on a regular expression 
		/// </summary>
		/// <param name="regex">A regular expression like .*blue.*</param>
		/// <param name="region">The cache region</param>
		public void ClearByRegex(System.Text.RegularExpressions.Regex regex, string region = CacheProviders.BaseCacheProvider.DefaultRegion)
		{
			// Uses the providers from _config rather than Primary/Secondary. They are the same
			// objects unless Config was replaced after construction.
			var primaryKeys = GetPrimaryCacheKeys(region);
			foreach (string key in primaryKeys)
			{
				if (regex.IsMatch(key))
				{
					// RemoveInternal is used instead of Remove, and these removals are not wrapped
					// by the ThrowExceptions handling.
					_config.PrimaryCache.RemoveInternal(key, region);

					// Keys matched in the primary are also removed from the secondary. A second
					// pass below covers keys that exist only in the secondary.
					if (_config.SecondaryCache != null)
						_config.SecondaryCache.RemoveInternal(key, region);
				}
			}

			if (_config.SecondaryCache != null)
			{
				var secondaryKeys = GetSecondaryCacheKeys(region);
				foreach (string key in secondaryKeys)
				{
					if (regex.IsMatch(key))
						_config.SecondaryCache.RemoveInternal(key, region);
				}
			}
		}


		
		#endregion //End of ClearBy functions

		/// <summary>
		/// Flush data in the backing store synchronously.  The configuration property 
		/// UseWriteBehind must be true and it must be an async provider
		/// </summary>
		/// <param name="seconds">The amount of seconds to wait until we are finished</param>
		public void Flush(int seconds)
		{
			// Does nothing unless the secondary is an async provider with asynchronous set and
			// remove enabled.
			if (Secondary != null && Secondary is IAsyncProvider)
			{
				var async = Secondary as IAsyncProvider;
				if (async.IsAsyncSetAndRemove)
				{
					async.Flush(seconds);
				}
			}
		}

		#region Private

		private string GetParameterList(params object[] list)
		{
			StringBuilder parmStr = new StringBuilder(256);
			//Function parameters

			foreach (object item in list)
			{
				// Null and DBNull get fixed markers, so null, DBNull and the strings
				// "(null)"/"DBNull" produce the same key text.
				if (item == null)
					parmStr.Append("(null),");
				else if (item == DBNull.Value)
					parmStr.Append("DBNull,");
				else
				{
					try
					{
						parmStr.Append(item.ToString());
					}
					catch
					{
						// A ToString that throws contributes the literal "exception", so such
						// objects all share the same key fragment.
						parmStr.Append("exception");
					}

					parmStr.Append(",");
				}
			}

			// Values are comma-joined, so the arguments ("a,b") and ("a","b") produce the same
			// key.
			return StringUtil.TakeOffEnd(parmStr.ToString(), ",");
		}

		private void CheckDisposed()
		{
			if (_isDisposed)
				throw new ObjectDisposedException("SmartCache");
		}


		private void VerifyConfig(SmartConfig config)
		{
			if (config == null)
				throw new ArgumentNullException("config");

			if (config.PrimaryCache == null)
				throw new ArgumentNullException("config.PrimaryCache");
		}

		private void VerifyRegion(string region)
		{
			// Null is accepted here; only the length is limited, to 254 characters.
			if (region != null && region.Length > 254)
				throw new ArgumentException("Region can be a maximum of 254 characters");
		}

		private void CheckLicense()
		{
			// The product code includes only the major version of this assembly, so minor version
			// changes reuse the same license.
			string productName = "CACHE-V" + Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();

			LicensingLibrary v = new LicensingLibrary(productName,
										 ".NET Caching Library",
										 "https://vendor.example/products/net-caching-library",
										 this.Config.UserName,
										 this.Config.LicenseKey);

			bool success = v.CheckLicense();

			// A failed check throws a plain Exception carrying the library's explanatory text.
			if (!success)
				throw new Exception(v.AdditionalInfo);
		}
		#endregion
	}

	/// <summary>
	/// The configuration for the caching class
	/// </summary>
	public class SmartConfig
	{
		/// <summary>
		/// Create a configuration for single level cache only
		/// </summary>
		/// <param name="primaryCache">The primary cache or in-memory cache</param>
		public SmartConfig(BaseCacheProvider primaryCache)
		{
			this.PrimaryCache = primaryCache;
			SetDefaults();
		}

		/// <summary>
		/// Create a configuration for two level cache
		/// </summary>
		/// <param name="primaryCache">The primary cache or in-memory cache</param>
		/// <param name="secondaryCache">The secondary cache or slower file backed cache</param>
		public SmartConfig(BaseCacheProvider primaryCache, BaseCacheProvider secondaryCache)
		{
			this.PrimaryCache = primaryCache;
			this.SecondaryCache = secondaryCache;

			SetDefaults();
		}

		private void SetDefaults()
		{
			// Defaults: 20 minutes and 10 MB for the primary, 1440 minutes (one day) and 50 MB for
			// the secondary.
			this.DefaultPrimaryExpirationInMinutes = 20;
			this.DefaultPrimaryMaxSizeInMegabytes = 10;

			this.DefaultSecondaryExpirationInMinutes = 1440;
			this.DefaultSecondaryMaxSizeInMegabytes = 50;
		}

		/// <summary>
		/// The primary cache or in-memory cache
		/// </summary>
		public BaseCacheProvider PrimaryCache { get; set; }

		/// <summary>
		/// Optional cache; null = no secondary caching
		/// </summary>
		public BaseCacheProvider SecondaryCache { get; set; }

		/// <summary>
		/// Object in primary cache will expire after this time (in minutes). Default is 20 minutes.
		/// </summary>
		public long DefaultPrimaryExpirationInMinutes { get; set; }

		/// <summary>
		/// Object in secondary cache will expire after this time (in minutes). Default is 1440 minutes (1 day)
		/// </summary>
		public long DefaultSecondaryExpirationInMinutes { get; set; }

		/// <summary>
		/// The maximum approximate size of the in-memory cache in megabytes.  This value is only used for the BasicRuntimeCacheProvider
		/// </summary>
		public int DefaultPrimaryMaxSizeInMegabytes { get; set; }

		/// <summary>
		/// The maximum approximate size of the in-memory cache in megabytes.  This value is not used by the FileCacheProvider
		/// </summary>
		public int DefaultSecondaryMaxSizeInMegabytes { get; set; }

		/// <summary>
		/// Licensing information
		/// </summary>
		public string UserName { get; set; }

		/// <summary>
		/// Licensing information
		/// </summary>
		public string LicenseKey { get; set; }
	}

	/// <summary>
	/// Wrapper class for expirations from cache used as parameters
	/// </summary>
	public class SmartParms
	{
		/// <summary>
		/// Constructor to cache parameters that are used as parameters to inserting information in the cache
		/// </summary>
		public SmartParms()
		{
			// Both policies start empty so callers can set their properties without null checks.
			this.PrimaryExpiration = new CacheItemPolicy();
			this.SecondaryExpiration = new CacheItemPolicy();
		}

		/// <summary>
		/// Constructor to cache parameters that are used as parameters to inserting information in the cache
		/// </summary>
		public SmartParms(string key, string region, DateTimeOffset primaryAbsoluteExpiration, DateTimeOffset secondaryAbsoluteExpiration)
		{
			this.Key = key;
			this.Region = region;
			this.PrimaryExpiration = new CacheItemPolicy() { AbsoluteExpiration = primaryAbsoluteExpiration, SlidingExpiration = SmartCache.NoSlidingExpiration };
			this.SecondaryExpiration = new CacheItemPolicy() { AbsoluteExpiration = secondaryAbsoluteExpiration, SlidingExpiration = SmartCache.NoSlidingExpiration };
		}


		/// <summary>
		/// A cache key that is unique to the object being stored
		/// </summary>
		public string Key { get; set; }

		/// <summary>
		/// The cache "region" which is like a sub-category such as "clients", "employees", "customers", etc.  It 
		/// is up to the developer to name this as needed.  The BaseCacheProvider.DefaultRegion can be used as a default
		/// </summary>
		public string Region { get; set; }

		/// <summary>
		/// Indicates when the item first stored in the cache is no longer valid.  This overrides what is in the configuration object of SmartCache
		/// </summary>
		public CacheItemPolicy PrimaryExpiration { get; set; }

		/// <summary>
		/// Indicates when the item second stored in the cache is no longer valid.  This overrides what is in the configuration object of SmartCache
		/// </summary>
		public CacheItemPolicy SecondaryExpiration { get; set; }
	}

	/// <summary>
	/// Object stored in the cache
	/// </summary>
	public class CacheInfo
	{
		/// <summary>
		/// Cache Key
		/// </summary>
		public string Key { get; set; }
		/// <summary>
		/// The cache region
		/// </summary>
		public string Region { get; set; }

		/// <summary>
		/// The cache item policy
		/// </summary>
		public CacheItemPolicy Policy { get; set; }
	}

}
