/*
 * Answers ZIP code and city questions over ZipCodeInfos by building three lookups on first use: a
 * dictionary from zip to record, a set of zip strings and a set of lower-cased city names. All
 * three builds share one lock, so concurrent first calls build each lookup only once. Each lookup
 * reflects the list as it was at its first use. Zip inputs are cut to five characters before
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TortaliaSoftware.AddressParser
{
    internal class ZipDb
    {
        /// <summary>
        /// One lock guards all three lazy builds.
        /// </summary>
        object _locker = new object();
        /// <summary>
        /// Fixed en-US casing rules for autocomplete results, independent of the current culture.
        /// </summary>
        System.Globalization.TextInfo _textInfo = new System.Globalization.CultureInfo("en-US", false).TextInfo;

        public ZipDb()
        {
            ZipCodeInfos = new List<ZipCodeInfo>();
        }

        /// <summary>
        /// Source data for every lookup; fill it before the first query, because each lookup is
        /// built once.
        /// </summary>
        public List<ZipCodeInfo> ZipCodeInfos { get; set; }

        private Dictionary<string, ZipCodeInfo> _byZip;
        private HashSet<string> _validZipCodes;
        private HashSet<string> _validCities;

        public ZipCodeInfo GetZipCodeInfoByZip(string zipCode)
        {
            if (string.IsNullOrEmpty(zipCode))
                return null;

            // Keeps the five-digit part of a ZIP+4, e.g. "12345-6789" becomes "12345".
            if (zipCode.Length > 5)
                zipCode = zipCode.Substring(0, 5);

            lock (_locker)
            {
                if (_byZip == null)
                {
                    _byZip = new Dictionary<string, ZipCodeInfo>();
                    foreach (var zipCodeInfo in ZipCodeInfos)
                    {
                        // When two records share a zip, the first in the list is kept.
                        if (!_byZip.ContainsKey(zipCodeInfo.Zip))
                            _byZip.Add(zipCodeInfo.Zip, zipCodeInfo);
                    }
                }

                if (_byZip.ContainsKey(zipCode))
                    return _byZip[zipCode];
            }

            return null;
        }

        public bool IsValidZipCode(string zipCode)
        {
            if (string.IsNullOrEmpty(zipCode))
                return false;

            if (zipCode.Length > 5)
                zipCode = zipCode.Substring(0, 5);

            lock (_locker)
            {
                if (_validZipCodes == null)
                {
                    _validZipCodes = new HashSet<string>();
                    foreach (var zip in ZipCodeInfos)
                    {
                        if (!_validZipCodes.Contains(zip.Zip))
                            _validZipCodes.Add(zip.Zip);
                    }
                }
            }

            return _validZipCodes.Contains(zipCode);
        }

        public bool IsValidCity(string city)
        {
            if (string.IsNullOrEmpty(city))
                return false;

            LoadCities();
            // Cities are stored lower-cased, so "Boston" and "BOSTON" both match.
            return _validCities.Contains(city.ToLower());
        }

        void LoadCities()
        {
            lock (_locker)
            {
                if (_validCities == null)
                {
                    _validCities = new HashSet<string>();
                    foreach (var zipCode in ZipCodeInfos)
                    {
                        // Primary and acceptable city names go into one set, so either name
                        // validates.
                        if (!_validCities.Contains(zipCode.PrimaryCity.ToLower()))
                            _validCities.Add(zipCode.PrimaryCity.ToLower());

                        foreach (var city in zipCode.AcceptableCities)
                        {
                            if (!_validCities.Contains(city.ToLower()))
                                _validCities.Add(city.ToLower());
                        }
                    }
                }
            }
        }

        public List<string> AutoCompleteCity(string startsWithString, int limit)
        {
            if (string.IsNullOrEmpty(startsWithString))
                return new List<string>();

            LoadCities();

            startsWithString = startsWithString.ToLower();

            // Matches the lower-cased prefix, sorts, then keeps at most limit names; zero or a
            // negative limit gives an empty list.
            var order = _validCities.Where(o => o.StartsWith(startsWithString)).OrderBy(o => o).Take(limit).ToList();

            for (int i = 0; i < order.Count; i++)
            {
                // Restores display casing, e.g. "new york" becomes "New York".
                order[i] = _textInfo.ToTitleCase(order[i]);
            }

            return order;
        }
    }
}
