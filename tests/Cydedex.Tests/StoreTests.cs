/*
 * Tests SessionStore and InFileCacheStore, which tie one key, optionally scoped to the visitor, to
 * a typed Value kept in the session or the file cache. Child entries are stored beside the parent
 * under derived keys. After Disconnect, Value changes stay in the store object until SaveChanges
 * or RestoreConnectionAndSaveChanges writes them. A second Web.Request("", context) stands for the
 * same visitor returning with the same session and cookies.
 */
using System;
using System.IO;
using Xunit;

namespace Cydedex.Tests
{
    public class SessionStoreTests
    {
        [Fact]
        public void ValueLivesInTheSessionUnderItsScope()
        {
            var context = Web.Request();
            // With the User identity source, the key becomes "visits_" plus an identifier, and the
            // value sits in context.Session under store.Key.
            var store = new SessionStore<int>("visits", SessionIdentitySource.User);
            store.Value = 3;
            Assert.Equal(3, store.Value);
            Assert.Equal(3, context.Session[store.Key]);
            Assert.StartsWith("visits_", store.Key);
            Assert.True(store.KeyExists);

            // Clear removes the entry, and Value then gives default(int), 0.
            store.Clear();
            Assert.False(store.KeyExists);
            Assert.Equal(0, store.Value);

            // The non-generic store has a dynamic Value. A second instance with the same name
            // reads what the first wrote.
            dynamic any = new SessionStore("any");
            any.Value = "text";
            Assert.Equal("text", (string)new SessionStore("any").Value);
        }

        [Fact]
        public void ChildrenAreKeptBesideTheParent()
        {
            Web.Request();
            var store = new SessionStore<string>("menu");
            // An indexer returns a child store kept under the parent key, "_" and the child key,
            // so DayOfWeek.Monday maps to "menu_Monday". SetChildValue takes the value first and
            // the child key second, and the parent's own Value stays null.
            store["open"].Value = "yes";
            store.SetChildValue("mon", DayOfWeek.Monday);
            store.SetChildValue(2.5, "half");
            Assert.Equal("yes", store.GetChildValue("open"));
            Assert.Equal("mon", store[DayOfWeek.Monday].Value);
            Assert.Equal("half", store.GetChildValue(2.5));
            Assert.Equal("mon", Storage.Session.Get("menu_Monday"));
            Assert.Null(store.Value);

            var mine = new SessionStore<string>("mine", SessionIdentitySource.Session);
            mine["open"].Value = "yes";
            Assert.Equal("yes", mine.GetChildValue("open"));
        }

        [Fact]
        public void ADisconnectedStoreWritesOnSave()
        {
            Web.Request();
            var store = new SessionStore<string>("draft");
            store.Value = "first";
            // After Disconnect, Value changes stay in the store while the session still holds
            // "first". SaveChanges writes "second" but leaves the store disconnected.
            store.Disconnect();
            store.Value = "second";
            Assert.Equal("second", store.Value);
            Assert.Equal("first", Storage.Session.Get("draft"));

            store.SaveChanges();
            Assert.Equal("second", Storage.Session.Get("draft"));
            Assert.False(store.IsConnected);

            // Setting null, then reconnecting and saving, removes the session entry.
            store.Value = null;
            store.RestoreConnectionAndSaveChanges();
            Assert.True(store.IsConnected);
            Assert.Null(Storage.Session.Get("draft"));

            store.Value = "third";
            store.Disconnect();
            // A null set while disconnected also removes the entry once SaveChanges runs.
            store.Value = null;
            store.SaveChanges();
            Assert.Null(Storage.Session.Get("draft"));
        }

        [Fact]
        public void AValueClearedOnceRetrievedIsReadOnce()
        {
            Web.Request();
            // IsClearedOnceRetrieved empties the entry on the first read, so the second read is
            // null.
            var store = new SessionStore<string>("flash") { IsClearedOnceRetrieved = true };
            store.Value = "saved";
            Assert.Equal("saved", store.Value);
            Assert.Null(store.Value);
        }

        [Fact]
        public void SizeCompressionAndText()
        {
            Web.Request();
            var store = new SessionStore<string>("long");
            store.Value = new string('a', 400);
            // The 400 'a's give a size of 400, and for such a repetitive string the compression
            // level is expected to fall between 1 and 30. ToString returns a string value as is
            // but an array as JSON, and a null value has size 0.
            Assert.Equal(400, store.GetSize());
            Assert.InRange(store.GetCompressionLevel(), 1, 30);
            Assert.Equal(new string('a', 400), store.ToString());

            var list = new SessionStore<int[]>("list");
            list.Value = new[] { 1, 2 };
            Assert.Equal("[1,2]", list.ToString());
            list.Value = null;
            Assert.Equal(0, list.GetSize());
        }
    }

    public class InFileCacheStoreTests
    {
        [Fact]
        public void ValueLivesInTheFileCacheWithLifetimeAndEncryption()
        {
            var context = Web.Request();
            // The store uses session scope, a one-hour lifetime and a final true. The key gains
            // "_" and the session ID, and the raw cached text does not contain the date in plain
            // form.
            var store = new InFileCacheStore<DateTime>("first-visit", Scopes.Session, TimeSpan.FromHours(1), false, true);
            var when = new DateTime(2026, 12, 14, 9, 30, 0);
            store.Value = when;
            Assert.Equal(when, store.Value);
            Assert.Equal("first-visit_" + context.Session.SessionID, store.Key);
            Assert.True(store.KeyExists);
            Assert.DoesNotContain("2026", Storage.InFileCache.Get(store.Key));

            Web.Request("", context);
            // A store built the same way on the next request, with the same session, finds the
            // value.
            Assert.Equal(when, new InFileCacheStore<DateTime>("first-visit", Scopes.Session, TimeSpan.FromHours(1), false, true).Value);

            store.Clear();
            Assert.False(store.KeyExists);
            Assert.Equal(default(DateTime), store.Value);
        }

        [Fact]
        public void AStoreWithItsOwnFolderReadsWhatItWrote()
        {
            Web.Request();
            string folder = Path.Combine(Web.Folder, "own");
            // With FolderPath set, the entry file "note.txt" goes into that folder, and the
            // default cache does not see the key.
            var store = new InFileCacheStore<string>("note") { FolderPath = folder };
            store.Value = "kept";
            Assert.Equal("kept", store.Value);
            Assert.True(File.Exists(Path.Combine(folder, "note.txt")));
            Assert.Null(Storage.InFileCache.Get("note"));
            Assert.True(store.KeyExists);
            store.Clear();
            Assert.False(store.KeyExists);
        }

        [Fact]
        public void AnExpiredValueIsGone()
        {
            Web.Request();
            // A negative lifetime makes the written value expired at once, so Value is null and
            // KeyExists is false.
            var store = new InFileCacheStore<string>("short", Scopes.Global, TimeSpan.FromSeconds(-1), false, false);
            store.Value = "x";
            Assert.Null(store.Value);
            Assert.False(store.KeyExists);
        }

        [Fact]
        public void DynamicValuesChildrenAndBuffer()
        {
            Web.Request();
            var store = new InFileCacheStore("bag", Scopes.Global, TimeSpan.FromHours(1), false, false);
            store.Value = 5;
            Assert.Equal(5, (int)store.Value);
            store["name"].Value = "ann";
            Assert.Equal("ann", (string)store.GetChildValue("name"));

            // While disconnected, a fresh store still reads 5. Only
            // RestoreConnectionAndSaveChanges writes the 6.
            store.Disconnect();
            store.Value = 6;
            Assert.Equal(5, (int)new InFileCacheStore("bag").Value);
            store.RestoreConnectionAndSaveChanges();
            Assert.Equal(6, (int)new InFileCacheStore("bag").Value);
            Assert.Equal("6", store.ToString());
        }
    }
}
