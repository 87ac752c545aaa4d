/*
 * Plain classes with public settable properties for the cache tests to store. Make always sets the
 * same birth date and the tags a and b, and sets age 42 unless another is given, so round trips
 * can compare every field.
 */
using System;
using System.Collections.Generic;

namespace Tests.Caching
{
    /// <summary>
    /// Objects to cache: public properties, as the serializer writes them.
    /// </summary>
    public class Person
    {
        public string Name { get; set; }
        public int Age { get; set; }
        public DateTime Born { get; set; }
        public List<string> Tags { get; set; }

        public static Person Make(string name, int age = 42)
        {
            return new Person { Name = name, Age = age, Born = new DateTime(1980, 5, 17), Tags = new List<string> { "a", "b" } };
        }
    }

    public class Order
    {
        public int Number { get; set; }
        public string Text { get; set; }
    }
}
