/*
 * Exercises the preferences nodes end to end through PreferencesFactory, running most tests once
 * against the registry store and once against the file store through xUnit theories. Tests check
 * effects in the medium itself, opening the node's key under the current user registry hive or its
 * folder under local application data, so they depend on where each store keeps its data. NewNode
 * gives each test a fresh node whose name carries a new GUID, and each test ends by removing that
 * node, which also drops its children.
 */
namespace Nap.Tests
{
	using Microsoft.Win32;
	using Nap.Event;
	using Nap.Store;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Threading;
	using Xunit;

	/// <summary>
	/// Each job through PreferencesFactory and the real stores; every test works on its own
	/// uniquely named node under the user root and removes it at its end.
	/// </summary>
	public class PreferencesNodeTests
	{
		/// <summary>
		/// Public fields and the implicit public parameterless constructor let XmlSerializer write
		/// and read this type.
		/// </summary>
		public class Sample
		{
			public string Text;
			public int Number;
		}

		private static readonly string userFileRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "talvifen");

		private static BackingStore Store(string store)
		{
			return store == "registry" ? (BackingStore)new RegistryBackingStore() : new WindowsFileBackingStore();
		}

		private static IPreferencesNode NewNode(string store)
		{
			return PreferencesFactory.GetUserRootNode(Store(store)).GetNodeForPath("nap-test-" + Guid.NewGuid().ToString("N"));
		}

		// the node's key opened through Microsoft.Win32, null when it is not in the registry
		private static RegistryKey OpenRegistryKey(IPreferencesNode node)
		{
			// The node path maps onto registry subkeys by turning each slash into a backslash, so
			// each path segment becomes one nested subkey under the tests' software key.
			return Registry.CurrentUser.OpenSubKey(@"Software\talvifen" + node.AbsolutePath.Replace('/', '\\'));
		}

		// true when the node's registry key or folder is in the store itself
		private static bool InStore(string store, IPreferencesNode node)
		{
			if (store == "registry")
				return OpenRegistryKey(node) != null;
			return Directory.Exists(userFileRoot + node.AbsolutePath);
		}

		[Theory]
		[InlineData("registry")]
		[InlineData("file")]
		public void RootsOfEachStore(string store)
		{
			// Each store is asked for both roots; only the system root reports IsSystemNode, and
			// both are parentless with path /.
			IPreferencesNode user = PreferencesFactory.GetUserRootNode(Store(store));
			IPreferencesNode system = PreferencesFactory.GetSystemRootNode(Store(store));
			Assert.False(user.IsSystemNode);
			Assert.True(system.IsSystemNode);
			foreach (IPreferencesNode root in new IPreferencesNode[] { user, system })
			{
				Assert.Equal("/", root.AbsolutePath);
				Assert.Null(root.Parent);
				Assert.Same(root, root.Root);
			}
		}

		[Fact]
		public void RegistryRootFindsNodesOfAnEarlierRun()
		{
			IPreferencesNode node = NewNode("registry");
			// A second AppDomain has its own static state, so the registry root there is built
			// afresh and can only know the node from what the registry holds.
			AppDomain nextRun = AppDomain.CreateDomain("next run", null, AppDomain.CurrentDomain.SetupInformation);
			nextRun.SetData("path", node.AbsolutePath);
			nextRun.DoCallBack(FindNodeInThisRun);
			bool found = (bool)nextRun.GetData("found");
			AppDomain.Unload(nextRun);
			// The node is removed before the assertion so a failed check still leaves nothing
			// behind.
			node.RemoveNode();
			Assert.True(found);
		}

		private static void FindNodeInThisRun()
		{
			IPreferencesNode root = PreferencesFactory.GetUserRootNode(new RegistryBackingStore());
			string path = (string)AppDomain.CurrentDomain.GetData("path");
			// Substring(1) drops the leading slash, so the path /nap-test-... is compared with the
			// bare child name.
			AppDomain.CurrentDomain.SetData("found", root.NodeExists(path) && Array.IndexOf(root.ChildrenNames, path.Substring(1)) >= 0);
		}

		[Theory]
		[InlineData("registry")]
		[InlineData("file")]
		public void GetNodeForPathCreatesMissingNodes(string store)
		{
			IPreferencesNode top = NewNode(store);
			// The doubled and trailing slashes check that empty segments are skipped: b//c/ yields
			// the path ending /b/c.
			IPreferencesNode c = top.GetNodeForPath("b//c/");
			Assert.Equal("c", c.Name);
			Assert.Equal(top.AbsolutePath + "/b/c", c.AbsolutePath);
			Assert.Same(top.Root, c.Root);
			Assert.True(InStore(store, c));
			IPreferencesNode b = c.GetNodeForPath(top.AbsolutePath + "/b");
			Assert.Same(b, c.Parent);
			Assert.Same(top, b.Parent);
			Assert.Equal(new[] { "b" }, top.ChildrenNames);
			Assert.Equal(new[] { b }, top.Children);
			top.RemoveNode();
		}

		[Theory]
		[InlineData("registry")]
		[InlineData("file")]
		public void NodeExistsCreatesNothing(string store)
		{
			IPreferencesNode top = NewNode(store);
			top.GetNodeForPath("b");
			Assert.True(top.NodeExists("b"));
			Assert.True(top.Root.NodeExists(top.AbsolutePath + "/b"));
			// Asking twice checks that the first query did not create b/x as a side effect.
			Assert.False(top.NodeExists("b/x"));
			Assert.False(top.NodeExists("b/x"));
			Assert.Equal(new[] { "b" }, top.ChildrenNames);
			top.RemoveNode();
		}

		[Theory]
		[InlineData("registry")]
		[InlineData("file")]
		public void TypedValuesReadBackEqualInAnyCulture(string store)
		{
			IPreferencesNode node = NewNode(store);
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE writes a comma as the decimal separator, so culture-sensitive formatting on
			// either side would break the round trip checked below.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				node["s"] = "text";
				node["bo"] = true;
				node["i"] = -7;
				node["l"] = long.MaxValue;
				// 0.1 + 0.2 and 1f / 3 have long fractions, so equality holds only if full
				// precision survives storage.
				node["d"] = 0.1 + 0.2;
				node["f"] = 1f / 3;
				node["m"] = 1.25m;
				node["by"] = new byte[] { 0, 1, 255 };
				Assert.Equal("text", node.GetString("s", null));
				Assert.True(node.GetBoolean("bo", false));
				Assert.Equal(-7, node.GetInt32("i", 0));
				Assert.Equal(long.MaxValue, node.GetInt64("l", 0));
				Assert.Equal(0.1 + 0.2, node.GetDouble("d", 0));
				Assert.Equal(1f / 3, node.GetSingle("f", 0));
				Assert.Equal(1.25m, node.GetDecimal("m", 0));
				Assert.Equal(new byte[] { 0, 1, 255 }, node.GetByteArray("by", null));

				// Every getter returns the supplied default for a missing key.
				Assert.Equal("def", node.GetString("none", "def"));
				Assert.True(node.GetBoolean("none", true));
				Assert.Equal(3, node.GetInt32("none", 3));
				Assert.Equal(4L, node.GetInt64("none", 4));
				Assert.Equal(5.5, node.GetDouble("none", 5.5));
				Assert.Equal(6.5f, node.GetSingle("none", 6.5f));
				Assert.Equal(7.5m, node.GetDecimal("none", 7.5m));
				Assert.Null(node.GetByteArray("none", null));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
				node.RemoveNode();
			}
		}

		[Theory]
		[InlineData("registry")]
		[InlineData("file")]
		public void SerializedObjectReadsBack(string store)
		{
			IPreferencesNode node = NewNode(store);
			node["o"] = new Sample { Text = "t", Number = 9 };
			Sample read = (Sample)node.GetSerializedObject("o", typeof(Sample), null);
			Assert.Equal("t", read.Text);
			Assert.Equal(9, read.Number);
			Sample def = new Sample();
			Assert.Same(def, node.GetSerializedObject("none", typeof(Sample), def));
			node.RemoveNode();
		}

		[Theory]
		[InlineData("registry")]
		[InlineData("file")]
		public void KeysListsEveryValue(string store)
		{
			IPreferencesNode node = NewNode(store);
			node["a"] = "1";
			node["b"] = new byte[] { 2 };
			string[] keys = node.Keys;
			Array.Sort(keys);
			Assert.Equal(new[] { "a", "b" }, keys);
			node.RemoveNode();
		}

		[Theory]
		[InlineData("registry")]
		[InlineData("file")]
		public void LengthCopyAndAppend(string store)
		{
			IPreferencesNode node = NewNode(store);
			node["k"] = "abc";
			Assert.Equal(3, node.Length("k"));
			Assert.Equal(0, node.Length("none"));
			node.Copy("k", "dup");
			node.Append("k", "de");
			// Appending to a key that does not exist yet stores only the appended text.
			node.Append("new", "x");
			Assert.Equal("abc", node.GetString("dup", null));
			Assert.Equal("abcde", node.GetString("k", null));
			Assert.Equal("x", node.GetString("new", null));
			node.RemoveNode();
		}

		[Theory]
		[InlineData("registry")]
		[InlineData("file")]
		public void RemovePreferenceAndRemoveAll(string store)
		{
			IPreferencesNode node = NewNode(store);
			node["a"] = "1";
			node["b"] = "2";
			node["c"] = new byte[] { 3 };
			Assert.True(node.RemovePreference("a"));
			// A second removal of the same key reports false.
			Assert.False(node.RemovePreference("a"));
			Assert.Null(node.GetString("a", null));
			node.RemoveAllPreferences();
			Assert.Empty(node.Keys);
			node.RemoveNode();
		}

		[Theory]
		[InlineData("registry")]
		[InlineData("file")]
		public void SynchronizeWritesToTheStore(string store)
		{
			IPreferencesNode top = NewNode(store);
			IPreferencesNode child = top.GetNodeForPath("c");
			child["k"] = "v";
			top.SynchronizeWithStore();
			// Values are read straight from the medium: the registry value under the node's key,
			// or a file named by the key inside the node's folder.
			string stored = store == "registry"
				? (string)OpenRegistryKey(child).GetValue("k")
				: File.ReadAllText(userFileRoot + child.AbsolutePath + "/k");
			Assert.Equal("v", stored);
			top.RemoveNode();
		}

		[Theory]
		[InlineData("registry")]
		[InlineData("file")]
		public void RemoveNodeRemovesChildren(string store)
		{
			IPreferencesNode top = NewNode(store);
			IPreferencesNode child = top.GetNodeForPath("c");
			child["k"] = "v";
			top.RemoveNode();
			Assert.False(InStore(store, top));
			Assert.False(InStore(store, child));
			// Besides the medium, the root's in-memory children must no longer list the removed
			// node.
			Assert.False(top.Root.NodeExists(top.AbsolutePath));
			Assert.DoesNotContain(top.Name, top.Root.ChildrenNames);
		}

		[Fact]
		public void EventsReachSubscribers()
		{
			IPreferencesNode top = NewNode("file");
			List<object> seen = new List<object>();
			top.ChildNodeAdded += delegate(object sender, ChildNodeEventArgs args) { seen.Add(sender); seen.Add(args.ChildNode); };
			top.ChildNodeRemoved += delegate(object sender, ChildNodeEventArgs args) { seen.Add(sender); seen.Add(args.ChildNode); };
			IPreferencesNode child = top.GetNodeForPath("c");
			child.PreferenceChanged += delegate(object sender, PreferenceChangeEventArgs args) { seen.Add(sender); seen.Add(args.Key); seen.Add(args.NewValue); };
			child["k"] = "v";
			child.RemovePreference("k");
			child.RemovePreference("k");
			child.RemoveNode();
			// Expected order: ChildNodeAdded gives top and child; setting k gives child, k, v; the
			// first removal gives child, k, null; the second removal finds nothing and raises no
			// event; RemoveNode gives top and child through ChildNodeRemoved.
			Assert.Equal(new object[] { top, child, child, "k", "v", child, "k", null, top, child }, seen);
			top.RemoveNode();
		}

		[Fact]
		public void FileSystemRepresentative()
		{
			IPreferencesNode fileNode = NewNode("file");
			IPreferencesNode registryNode = NewNode("registry");
			// The file node's directory is expected to be the store's root folder itself, while a
			// registry node has no directory.
			Assert.Equal(userFileRoot, ((AbstractPreferencesNode)fileNode).FileSystemRepresentative.FullName);
			Assert.Null(((AbstractPreferencesNode)registryNode).FileSystemRepresentative);
			fileNode.RemoveNode();
			registryNode.RemoveNode();
		}

		[Fact]
		public void StoreFailureReachesCallerAsPreferencesStorageException()
		{
			IPreferencesNode node = NewNode("file");
			node["taken"] = "v";
			// The value taken already exists in the node, and the test expects that asking for a
			// child node of the same name fails in the file store with the failure surfacing as
			// PreferencesStorageException.
			Assert.Throws<PreferencesStorageException>(() => node.GetNodeForPath("taken"));
			node.RemoveNode();
		}
	}
}
