/*
 * Keeps named file contents in memory under a total byte budget and a lifetime. Add updates the
 * running size in info.Size, and once that total exceeds MaxSize it drops every entry rather than
 * evicting a few. Get first runs an expiry sweep and then refreshes the timestamp of the entry it
 * returns. The sweep runs at most once per lifetime, measured from info.Created.
 */
namespace Caching
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
	
	internal sealed class ExpiringCache{
		
		private Dictionary<string,StoredFile> files;
		private long maxSize = 0;
		private ExpiringEntry.ExpiryInfo info;
		
		public ExpiringCache() {
			this.info = new ExpiringEntry.ExpiryInfo();
			this.files = new Dictionary<string,StoredFile>();
					
			// Starting from MinValue makes the elapsed time huge. The first Get on a non-empty
			// cache therefore always runs a sweep.
			this.info.Created = DateTime.MinValue;
			ResetDefaults();
		}
		
		public long MaxSize() {
			return maxSize;
		}
		
		public void MaxSize(long value) {
			maxSize = value;
		}
		
		private void ResetDefaults() {
			SetDefaultMaxSize();
			SetDefaultLifetime();
		}
		
		private void SetDefaultLifetime() {
			this.Lifetime(new TimeSpan(0, 20, 0));
		}
		
		private void SetDefaultMaxSize() {
			MaxSize(5120000);
		}
		
		public void Clear() {
			this.files = new Dictionary<string,StoredFile>();
			// Clear keeps Created and Lifetime. Only the entries and the size total are reset.
			this.info.Size = 0L;
		}
		
		public void Add(string name, StoredFile file) {
			// With a MaxSize of zero or less, nothing is stored. For a negative MaxSize, an empty
			// cache still has Size 0, which is greater than MaxSize, so it is cleared.
			if (MaxSize() > 0) {
				if (this.files.ContainsKey(name)) {
					this.info.Size -= this.files[name].Length();
					this.files[name] = file;
				} else
					this.files.Add(name, file);
				// A replacement subtracts the old length before adding the new one. For example,
				// swapping a 100-byte entry for 300 bytes leaves Size up by a net 200.
				this.info.Size += file.Length();
			}
			TrimIfTooLarge();
		}
		
		public void Remove(string name) {
			if (this.files.ContainsKey(name)) {
				this.info.Size -= this.files[name].Length();
				this.files.Remove(name);
			}
		}
		
		public byte[] Get(string name) {
			RemoveExpired();
			if (!this.files.ContainsKey(name))
				return null;
			// Refreshing the timestamp on each hit keeps entries that are read often out of the
			// next sweep.
			this.files[name].Timestamp(DateTime.Now);
			return this.files[name].Content();
		}
		
		public TimeSpan Lifetime() {
			return this.info.Lifetime;
		}
		
		public void Lifetime(TimeSpan value) {
			this.info.Lifetime = value;
		}
		
		private void TrimIfTooLarge() {
			if (this.info.Size <= MaxSize())
				return;
			// This clears the whole cache, including the file that was just added.
			this.Clear();
		}
		
		private void RemoveExpired() {
			if (this.info.Size == 0)
				return;
			DateTime cutoff = DateTime.Now;
			TimeSpan elapsed = cutoff - this.info.Created;
			// For example, with a 20-minute lifetime and the last sweep 25 minutes ago, the cutoff
			// becomes now minus 20 minutes. Entries untouched since then are removed, and Created
			// moves to now.
			if (elapsed.TotalMinutes > Lifetime().TotalMinutes) {
				cutoff = cutoff.AddMinutes(-Lifetime().TotalMinutes);
				var entries = this.files.ToList();
				foreach (var entry in entries) {
					if (entry.Value.Timestamp() <= cutoff) {
						this.info.Size -= entry.Value.Length();
						this.files.Remove(entry.Key);
					}
				}
				this.info.Created = DateTime.Now;
			}
		}
	}
}
