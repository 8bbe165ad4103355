/*
 * Keeps two XML registry files next to the client executable, one listing installed add-ons and
 * one listing add-ons still being installed. Both paths are built once, on first access, from the
 * folder of the path that B1Client.GetB1ClientInstalledFullPath_OD returns, and one XmlSerializer
 * per collection type is built in the static constructor and reused. Every public mutator takes
 * the lock on UpdateDaemon.SynchronizedRoot and does a full read-modify-write of its file, so
 * threads that use the same lock see whole updates. Register, Save and Remove work on the
 * installed file; RemoveInstalling works on the installing file.
 */
using Evbetix.ClientAgent.Model;
using Evbetix.Logger;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Evbetix.ClientAgent
{
    class ExtensionRegistration
    {
        /// <summary>
        /// Each serializer is built once per collection type here and shared by every call below.
        /// </summary>
        static ExtensionRegistration()
        {
            installedSerializer = new XmlSerializer(typeof(InstalledAddOnCollection));
            installingSerializer = new XmlSerializer(typeof(InstallingAddOnCollection));
        }

        private static XmlSerializer installedSerializer;
        private static XmlSerializer installingSerializer;

        private static string installedRegFile;

        public static string InstalledRegFile
        {
            get
            {
                // The path is cached after the first read, so a later change to the client's
                // install location is not picked up.
                if (installedRegFile == null)
                {
                    string folder = Path.GetDirectoryName(B1Client.GetB1ClientInstalledFullPath_OD());
                    installedRegFile = Path.Combine(folder, "AddOnsLocalRegistration.evbetix");
                }
                return installedRegFile;
            }
        }

        private static string installingRegFile;

        public static string InstallingRegFile
        {
            get
            {
                if (installingRegFile == null)
                {
                    string folder = Path.GetDirectoryName(B1Client.GetB1ClientInstalledFullPath_OD());
                    installingRegFile = Path.Combine(folder, "AddOnsInstall.evbetix");
                }
                return installingRegFile;
            }
        }

        /// <summary>
        /// Registers the specified addon to local registration file.
        /// </summary>
        /// <param name="addon">The addon.</param>
        public static void Register(InstalledAddOn addon)
        {
            // Holding the lock across both the read and the write stops two registrations from
            // reading the same old list, where one would overwrite the other's entry.
            lock (UpdateDaemon.SynchronizedRoot)
            {
                InstalledAddOnCollection collection;
                // A missing file starts an empty list, so the first registration creates the file.
                if (File.Exists(InstalledRegFile))
                {
                    using (StreamReader sr = new StreamReader(InstalledRegFile))
                    {
                        collection = (InstalledAddOnCollection)installedSerializer.Deserialize(sr);
                    }
                }
                else
                {
                    collection = new InstalledAddOnCollection();
                    collection.AddOns = new List<InstalledAddOn>();
                }

                // There is no duplicate check: registering the same add-on twice stores two
                // entries, and Remove later drops every entry with that ID.
                collection.AddOns.Add(addon);
                SaveInternal(collection);
            }
        }

        /// <summary>
        /// Saves the specified collection.
        /// </summary>
        /// <param name="collection">The collection.</param>
        public static void Save(InstalledAddOnCollection collection)
        {
            // Writes the caller's collection as the whole file and discards what it held before,
            // so pass a collection that was read from the file and then changed.
            lock (UpdateDaemon.SynchronizedRoot)
            {
                SaveInternal(collection);
            }
        }

        private static void SaveInternal(InstalledAddOnCollection collection)
        {
            // XmlWriter.Create with a path replaces the file's contents, so the collection must be
            // complete, not just the changes.
            using (XmlWriter writer = XmlWriter.Create(InstalledRegFile))
            {
                installedSerializer.Serialize(writer, collection, collection.Namespaces);
            }
        }

        /// <summary>
        /// Removes the specified addon id from local registration file.
        /// </summary>
        /// <param name="addOnId">The add on id.</param>
        public static void Remove(int addOnId)
        {
            lock (UpdateDaemon.SynchronizedRoot)
            {
                // No file means nothing is registered, so the call does nothing.
                if (File.Exists(InstalledRegFile))
                {
                    InstalledAddOnCollection collection;
                    using (StreamReader sr = new StreamReader(InstalledRegFile))
                    {
                        collection = (InstalledAddOnCollection)installedSerializer.Deserialize(sr);
                    }
                    
                    // When AddOns is null, or when nothing matches, the file is left untouched.
                    if (collection.AddOns != null)
                    {
                        // Matching is on Common.ID, so every entry for that add-on is removed; for
                        // example, two entries with ID 7 give removedCount 2.
                        int removedCount = collection.AddOns.RemoveAll(addon => addon.Common.ID == addOnId);
                        if (removedCount > 0)
                            SaveInternal(collection);
                    }                   
                }
            }
        }

        /// <summary>
        /// Removes the installing.
        /// </summary>
        /// <param name="addOnId">The add on id.</param>
        public static void RemoveInstalling(int addOnId)
        {
            lock (UpdateDaemon.SynchronizedRoot)
            {
                // A missing installing file counts as nothing to remove. Only
                // FileNotFoundException is swallowed; other I/O or XML errors reach the caller.
                try
                {
                    // One handle is used for both reading and the rewrite, and FileShare.Read lets
                    // other processes read the file meanwhile but not write to it.
                    using (FileStream fs = File.Open(InstallingRegFile, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                    {
                        StreamReader sr = new StreamReader(fs, true);
                        InstallingAddOnCollection collection = (InstallingAddOnCollection)installingSerializer.Deserialize(sr);
                        if (collection.AddOns != null)
                        {
                            int removedCount = collection.AddOns.RemoveAll(addon => addon.ID == addOnId);
                            if (removedCount > 0)
                            {
                                // The XML is rewritten in place from the start. SetLength then
                                // cuts off leftover bytes when the new XML is shorter; for
                                // example, an old 500-byte file with 420 new bytes ends at length
                                // 420.
                                fs.Position = 0;
                                SaveInternal(fs, collection);
                                fs.SetLength(fs.Position);
                            }
                        }
                        sr.Dispose();
                    }
                }
                catch (FileNotFoundException)
                {
                }
            }
        }

        /// <summary>
        /// Writes at the stream's current position without truncating; the caller sets Position
        /// beforehand and trims the length afterwards.
        /// </summary>
        private static void SaveInternal(FileStream fs, InstallingAddOnCollection collection)
        {
            installingSerializer.Serialize(fs, collection, collection.Namespaces);
        }
    }
}
