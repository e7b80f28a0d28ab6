// Stand-in for the OpenMcdf 2.x API (CompoundFile, CFStorage, CFStream), which NuGet no longer
// serves: just the members the offline engines call. The compound file itself is read and written
// by the served OpenMcdf 3 package (RootStorage, Storage, CfbStream).
using System;
using System.IO;

namespace OpenMcdf
{
    [Flags]
    public enum CFSConfiguration
    {
        Default = 1,
        SectorRecycle = 2,
        EraseFreeSectors = 4,
        NoValidationException = 8,
        LeaveOpen = 16
    }

    public enum CFSVersion
    {
        Ver_3 = 3,
        Ver_4 = 4
    }

    public enum CFSUpdateMode
    {
        ReadOnly,
        Update
    }

    public class CompoundFile
    {
        private RootStorage root;

        /// <summary>
        /// A new, empty compound file in memory; Save writes it out.
        /// </summary>
        public CompoundFile(CFSVersion version, CFSConfiguration configuration)
        {
            root = OpenMcdf.RootStorage.CreateInMemory(version == CFSVersion.Ver_3 ? Version.V3 : Version.V4, StorageModeFlags.None);
        }

        /// <summary>
        /// Opens a file; in Update mode the changes reach the file on Commit. In ReadOnly mode the
        /// file is read into memory, where it may be changed (as OpenMcdf 2 allows) but never saved.
        /// </summary>
        public CompoundFile(string fileName, CFSUpdateMode updateMode, CFSConfiguration configuration)
        {
            root = updateMode == CFSUpdateMode.ReadOnly
                ? OpenMcdf.RootStorage.Open(ReadIntoMemory(fileName), StorageModeFlags.None)
                : OpenMcdf.RootStorage.Open(fileName, FileMode.Open, FileAccess.ReadWrite, StorageModeFlags.Transacted);
        }

        public CFStorage RootStorage => new CFStorage(root);

        public void Commit()
        {
            root.Commit();
        }

        public void Save(string fileName)
        {
            using (var target = OpenMcdf.RootStorage.Create(fileName, Version.V4, StorageModeFlags.None))
            {
                root.CopyTo(target);
            }
        }

        public void Close()
        {
            root?.Dispose();
            root = null;
        }

        private static Stream ReadIntoMemory(string fileName)
        {
            var memory = new MemoryStream();
            using (var file = File.OpenRead(fileName))
            {
                file.CopyTo(memory);
            }
            return memory;
        }
    }

    public abstract class CFItem
    {
        protected CFItem(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public abstract bool IsStream { get; }

        public bool IsStorage => !IsStream;
    }

    public class CFStorage : CFItem
    {
        private readonly Storage storage;

        internal CFStorage(Storage storage) : base(storage.EntryInfo.Name)
        {
            this.storage = storage;
        }

        public override bool IsStream => false;

        public CFStorage AddStorage(string name) => new CFStorage(storage.CreateStorage(name));

        public CFStream AddStream(string name)
        {
            storage.CreateStream(name).Dispose();
            return new CFStream(storage, name);
        }

        public CFStream GetStream(string name)
        {
            storage.OpenStream(name).Dispose();
            return new CFStream(storage, name);
        }

        public bool TryGetStorage(string name, out CFStorage cfStorage)
        {
            cfStorage = storage.TryOpenStorage(name, out var child) ? new CFStorage(child) : null;
            return cfStorage != null;
        }

        public bool TryGetStream(string name, out CFStream cfStream)
        {
            cfStream = storage.TryGetEntryInfo(name, out var info) && info.Type == EntryType.Stream ? new CFStream(storage, name) : null;
            return cfStream != null;
        }

        public void Delete(string name)
        {
            storage.Delete(name);
        }

        public void VisitEntries(Action<CFItem> action, bool recursive)
        {
            foreach (var entry in storage.EnumerateEntries())
            {
                if (entry.Type == EntryType.Stream)
                {
                    action(new CFStream(storage, entry.Name));
                }
                else
                {
                    var child = new CFStorage(storage.OpenStorage(entry.Name));
                    action(child);
                    if (recursive)
                    {
                        child.VisitEntries(action, true);
                    }
                }
            }
        }
    }

    public class CFStream : CFItem
    {
        private readonly Storage parent;

        internal CFStream(Storage parent, string name) : base(name)
        {
            this.parent = parent;
        }

        public override bool IsStream => true;

        public byte[] GetData()
        {
            using (var stream = parent.OpenStream(Name))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public void SetData(byte[] data)
        {
            using (var stream = parent.OpenStream(Name))
            {
                stream.SetLength(0);
                stream.Write(data, 0, data.Length);
            }
        }
    }
}
