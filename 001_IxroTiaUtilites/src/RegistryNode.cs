/*
 * An in-memory tree of registry keys with their values and subkeys. FindNodeWithKeys searches
 * pre-order, depth-first. At each node, every value is mapped through preProcessor via SafeSelect
 * and null results are dropped. The node is returned if any mapped value satisfies predicate;
 * otherwise its children are searched in order and the first hit is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroTia.Utilites
{
	public class RegistryNode
	{
		public string FullPath { get; set; }
		public string Name { get; set; }
		public List<RegistryKeyValue> KeyValues { get; set; }
		public List<RegistryNode> SubKeys { get; set; }

		public override String ToString()
		{
			return String.Format("{0}, {1} KeyValues, {2} SubKeys", FullPath, KeyValues?.Count ?? 0, SubKeys?.Count ?? 0);
		}

		public RegistryNode FindNodeWithKeys<T>(Func<RegistryKeyValue, T> preProcessor, Func<T, bool> predicate) where T : class
		{
			return FindNodeWithKeys(this,preProcessor, predicate);
		}

		private static RegistryNode FindNodeWithKeys<T>(RegistryNode root, Func<RegistryKeyValue, T> preProcessor, Func<T, bool> predicate) where T : class
		{
			if (root == null)
				return null;
			// A node with no values ends the search there, so its subkeys are never visited even
			// if they would match.
			if (CollectionUtil.IsNullOrEmpty(root.KeyValues))
				return null;

			var processedKeys = root.KeyValues.Select(key => key.SafeSelect(preProcessor)).Where(key=>key != null).ToList();
			if (processedKeys.Any(predicate))
				return root;

			if (CollectionUtil.IsNullOrEmpty(root.SubKeys))
				return null;

			return root.SubKeys.Select(subKey => FindNodeWithKeys(subKey, preProcessor,predicate)).FirstOrDefault(camNode => camNode != null);
		}
	}

}
