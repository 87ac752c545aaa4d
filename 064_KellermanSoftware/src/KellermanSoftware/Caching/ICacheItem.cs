/*
 * Shape of one cached item: a byte payload, a Type and a long expiry.
 */
using System;

namespace KellermanSoftware.Caching
{
	internal interface ICacheItem
	{
		byte[] Data
		{
			get;
			set;
		}

		Type DataType
		{
			get;
			set;
		}

		long Expiry
		{
			get;
			set;
		}
	}
}
