// Stand-in for the Team Foundation client: the value types that the version control calls take and
// give, with only the members that the wrappers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum RecursionType
    {
        /// <summary>
        /// Only None and Full exist here; the library's RecursionType also has OneLevel.
        /// </summary>
        None,
        Full
    }

    public enum LockLevel
    {
        None,
        CheckOut
    }

    public enum DeletedState
    {
        Any
    }

    public enum ItemType
    {
        Any,
        File
    }

    [Flags]
    public enum GetOptions
    {
        None = 0,
        GetAll = 1
    }

    public enum LabelChildOption
    {
        Fail
    }

    [Flags]
    public enum ChangeType
    {
        None = 0,
        Add = 1,
        Edit = 2,
        Delete = 4,
        Lock = 8,
        Branch = 16
    }

    public abstract class VersionSpec
    {
        /// <summary>
        /// Latest here is a changeset bound of Int32.MaxValue, so every item resolves to its newest
        /// version; in the library it is a LatestVersionSpec.
        /// </summary>
        public static readonly VersionSpec Latest = new ChangesetVersionSpec(Int32.MaxValue);

        /// <summary>
        /// The last changeset that the item's version may come from; 0 where it has none.
        /// </summary>
        internal abstract int Bound(ServerStore store, string item);
    }

    public class ChangesetVersionSpec : VersionSpec
    {
        readonly int _changeset;

        public ChangesetVersionSpec(int changeset)
        {
            _changeset = changeset;
        }

        internal override int Bound(ServerStore store, string item)
        {
            return _changeset;
        }
    }

    public class DateVersionSpec : VersionSpec
    {
        readonly DateTime _date;

        public DateVersionSpec(DateTime date)
        {
            _date = date;
        }

        internal override int Bound(ServerStore store, string item)
        {
            return store.Changesets.Where(c => c.CreationDate <= _date).Select(c => c.ChangesetId).DefaultIfEmpty(0).Max();
        }
    }

    public class LabelVersionSpec : VersionSpec
    {
        readonly string _label;
        readonly string _scope;

        public LabelVersionSpec(string label, string scope)
        {
            _label = label;
            _scope = scope;
        }

        internal override int Bound(ServerStore store, string item)
        {
            Item labelled = store.Label(_label, _scope).Items.FirstOrDefault(i => i.ServerItem == item);
            return labelled == null ? 0 : labelled.ChangesetId;
        }
    }

    public class ItemSpec
    {
        internal readonly string Item;
        internal readonly RecursionType Recursion;

        public ItemSpec(string item, RecursionType recursionType)
        {
            Item = item;
            Recursion = recursionType;
        }
    }

    public class GetRequest
    {
        internal readonly ItemSpec ItemSpec;
        internal readonly VersionSpec Version;

        public GetRequest(string item, RecursionType recursionType, VersionSpec versionSpec)
        {
            ItemSpec = new ItemSpec(item, recursionType);
            Version = versionSpec;
        }
    }

    public class LabelItemSpec
    {
        internal readonly ItemSpec ItemSpec;
        internal readonly VersionSpec Version;

        /// <summary>
        /// exclude is ignored here, unlike the library, which keeps it as the spec's Exclude
        /// setting.
        /// </summary>
        public LabelItemSpec(ItemSpec itemSpec, VersionSpec version, bool exclude)
        {
            ItemSpec = itemSpec;
            Version = version;
        }
    }

    public class PendingChange
    {
        internal string ServerItem;
        internal LockLevel LockLevel;
        internal string SourceServerItem;
        internal int SourceVersion;

        public ChangeType ChangeType { get; internal set; }

        public string ChangeTypeName
        {
            get { return ChangeType.ToString().ToLowerInvariant(); }
        }

        public string FileName
        {
            get { return ServerItem.Substring(ServerItem.LastIndexOf('/') + 1); }
        }
    }

    public class ExtendedItem
    {
        public int VersionLocal { get; internal set; }
    }

    public class Item
    {
        internal Item(string serverItem, int changesetId)
        {
            ServerItem = serverItem;
            ChangesetId = changesetId;
        }

        public string ServerItem { get; }
        public int ChangesetId { get; }
    }

    public class Changeset
    {
        internal Changeset(int changesetId, string committer, string comment, DateTime creationDate)
        {
            ChangesetId = changesetId;
            Committer = committer;
            Comment = comment;
            CreationDate = creationDate;
        }

        public int ChangesetId { get; }
        public string Committer { get; }
        public string Comment { get; }
        public DateTime CreationDate { get; }
    }

    public class VersionControlLabel
    {
        internal string OwnerName;
        internal string Scope;

        public VersionControlLabel(VersionControlServer server, string name, string owner, string scope, string comment)
        {
            Name = name;
            OwnerName = owner;
            Scope = scope;
            Comment = comment;
        }

        public string Name { get; }
        public string Comment { get; }
        public DateTime LastModifiedDate { get; internal set; }
        public Item[] Items { get; internal set; } = new Item[0];
    }

    public class BranchRelative
    {
        public Item BranchFromItem { get; internal set; }
        public Item BranchToItem { get; internal set; }
    }

    public class BranchHistoryTreeItem
    {
        internal readonly List<BranchHistoryTreeItem> ChildItems = new List<BranchHistoryTreeItem>();

        public BranchHistoryTreeItem Parent { get; internal set; }
        public BranchRelative Relative { get; internal set; }

        public ICollection Children
        {
            get { return ChildItems; }
        }
    }

    public class Failure
    {
        internal Failure(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class ExceptionEventArgs : EventArgs
    {
        internal ExceptionEventArgs(Failure failure)
        {
            Failure = failure;
        }

        public Failure Failure { get; }
        public Exception Exception { get; }
    }

    public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs e);
}
