/*
 * Keeps a list of notes in a folder-based database stored encrypted and compressed. Each run loads
 * the list, appends one note, saves it with an author metadata entry and reloads it with its
 * metadata. It prints the count, version, save time, sizes and registered types, then backs the
 * folder up. Format and password are set before the first load, so loading and saving use the same
 * encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KellermanSoftware.NinjaDatabaseLite;
using TortaliaSoftware.NinjaDatabaseLite;

namespace Examples
{
    internal static class NinjaliteExample
    {
        public class Note
        {
            public string Text { get; set; }
            public DateTime Written { get; set; }
        }

        /// <summary>
        /// ninjalite [folder]: a database (folder) on disk; saves notes AES-encrypted and LZO-compressed with
        /// metadata, loads them back, and backs the folder up
        /// </summary>
        public static void Run(string[] args)
        {
            // GetFullPath makes the folder absolute, so the printed database and backup paths are
            // complete.
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "ninjalite-example"));

            using (var db = new NinjaDb(new FileDatabase(), string.Empty, string.Empty))
            {
                db.DatabaseName = folder;
                db.Format = EncodingFormat.AesEncryptedAndLzoCompressed;
                db.EncryptionPassword = "example password";

                // When Load yields null, for example before anything has been stored, a new list
                // is used; otherwise the stored list grows by one note per run.
                var notes = db.Load<List<Note>>() ?? new List<Note>();
                // With two notes already stored, the new note is "note 3".
                notes.Add(new Note { Text = "note " + (notes.Count + 1), Written = DateTime.Now });
                db.SaveWithMetaData(notes, new Dictionary<string, string> { { "author", Environment.UserName } });

                DataResult<List<Note>> result = db.LoadWithMetaData<List<Note>>();
                Console.WriteLine("database: " + folder);
                // The list cannot be empty here, since a note was added just before the save.
                Console.WriteLine("notes: " + result.Data.Count + ", last: " + result.Data[result.Data.Count - 1].Text);
                Console.WriteLine("version " + result.Version + ", saved " + result.ModifiedDate.ToString("u") + " (UTC), author " + result.MetaData["author"]);
                // Comparing the plain and stored sizes shows the combined effect of compression
                // and encryption on the saved list.
                Console.WriteLine("plain " + result.PlainSize + " bytes, stored " + result.StorageSize + " bytes");
                foreach (var type in db.GetRegisteredTypes())
                    Console.WriteLine("type " + type.Key + " -> " + type.Value);

                db.Backup(1);
                // The printed path is the folder path with the backup number, 1, appended.
                Console.WriteLine("backup: " + folder + "1");
            }
        }
    }
}
