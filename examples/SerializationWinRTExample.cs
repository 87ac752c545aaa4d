/*
 * Turns a goal into serialized, then compressed, then password-encrypted bytes, printing the size
 * after each stage. It reverses the stages in the opposite order to rebuild and print the goal.
 * The password is the first argument or a default, and the same password is used in both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using KellermanSoftware.SerializationWinRT;
using TortaliaSoftware.SerializationWinRT;

namespace Examples
{
    internal static class SerializationWinRTExample
    {
        public class Goal
        {
            public string Name { get; set; }
            public double Cost { get; set; }
            public List<string> Notes { get; set; }
        }

        public static void Run(string[] args)
        {
            string password = args.Length > 0 ? args[0] : "secret";
            // One note contains a non-ASCII character, which the round trip has to carry through.
            var goal = new Goal { Name = "See the northern lights", Cost = 1800, Notes = new List<string> { "winter", "Tromsø" } };

            // Async calls are blocked on with Result, so each stage completes before the next
            // begins.
            byte[] bytes = new Serializer().SerializeAsync(goal).Result;
            byte[] packed = new Compressor().CompressBytesAsync(bytes).Result;
            byte[] secret = new Encryptor().EncryptBytes(packed, password);
            Console.WriteLine("serialized {0} bytes, compressed {1}, encrypted {2}", bytes.Length, packed.Length, secret.Length);

            // Decryption comes first and deserialization last, mirroring the compress-then-encrypt
            // order above.
            byte[] back = new Compressor().DecompressBytesAsync(new Encryptor().DecryptBytes(secret, password)).Result;
            Goal copy = new Serializer().DeserializeAsync<Goal>(back).Result;
            Console.WriteLine("{0}: {1} ({2})", copy.Name, copy.Cost, string.Join(", ", copy.Notes));
        }
    }
}
