/*
 * Picks a backing store from the single command-line argument, writes five typed values into the
 * user node /example, flushes them with SynchronizeWithStore and prints each one read back through
 * its typed getter.
 */
namespace Nap.Example
{
	using Nap.Store;
	using System;

	/// <summary>
	/// Writes a few values under /example in the store named by the argument (registry or file)
	/// and reads them back.
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			BackingStore store;
			// Anything but exactly one argument equal to registry or file falls through to the
			// usage message and exit code 2.
			if (args.Length == 1 && args[0] == "registry")
				store = new RegistryBackingStore();
			else if (args.Length == 1 && args[0] == "file")
				store = new WindowsFileBackingStore();
			else
			{
				Console.Error.WriteLine("usage: Example registry|file");
				return 2;
			}

			IPreferencesNode node = PreferencesFactory.GetUserRootNode(store).GetNodeForPath("/example");
			node["greeting"] = "hello";
			node["count"] = 42;
			node["ratio"] = 0.75;
			node["enabled"] = true;
			node["bytes"] = new byte[] { 1, 2, 3 };
			node.SynchronizeWithStore();

			Console.WriteLine("{0} node {1}", args[0], node.AbsolutePath);
			Console.WriteLine("greeting = {0}", node.GetString("greeting", null));
			Console.WriteLine("count = {0}", node.GetInt32("count", 0));
			Console.WriteLine("ratio = {0}", node.GetDouble("ratio", 0));
			Console.WriteLine("enabled = {0}", node.GetBoolean("enabled", false));
			// BitConverter prints the bytes as hyphenated hex, here 01-02-03.
			Console.WriteLine("bytes = {0}", BitConverter.ToString(node.GetByteArray("bytes", null)));
			return 0;
		}
	}
}
