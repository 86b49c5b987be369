/*
 * Finds the root of a checkout from a path laid out as <first segment>\Projects\...\trunk, or
 * ...\branches\<rel-N.N or feature-N...>. The full path is split into segments and checked: the
 * second segment must be Projects, and some segment must be trunk or branches. It is then cut just
 * after trunk, or just after the branch folder. The overloads without arguments start from
 * PathUtil.GetCompiledFromDirectory. Segment comparisons ignore case.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxroTia.Utilites
{
	public static class ProjectPathUtil
	{
		public static string GetProjectRootFolderFullPath(string path)
		{
			var fullPathSegments = GetFullPathSegments(path);
			if (!FullPathStartsWithProject(fullPathSegments))
			{
				throw new ArgumentException(
					string.Format(
						"Path '{0}' is not a valid project hierarchy path: valid project hierarchy path should start with {1}", path,
						ProjectRoot), "path");
			}

			if (!PathContainsTrunkOrBranches(fullPathSegments))
				throw new ArgumentException(
					string.Format("Path '{0}' is not a valid project hierarchy path: valid project hierarchy path contains 'trunk' or 'branches'",
								  path), "path");


			// Takes the segments before the first trunk or branches, so this prefix's length is
			// that segment's index. Example: C:\Projects\App\branches\rel-2.1\src splits into [C:,
			// Projects, App, branches, rel-2.1, src]. The prefix holds 3 items, branches is at
			// index 3, and the result is C:\Projects\App\branches\rel-2.1.
			var pathUntilTrunkOrBranches = fullPathSegments.TakeWhile(s => !SegmentIsTrunkOrBranches(s)).ToArray();
			var trunkOrBranches = fullPathSegments[pathUntilTrunkOrBranches.Length];
			if (SegmentIsTrunk(trunkOrBranches))
				return CombineFullPathSegments(pathUntilTrunkOrBranches.Append(trunkOrBranches));

			// A branches segment must be followed by a version segment, so a path ending in
			// branches fails here.
			if (fullPathSegments.Length <= (pathUntilTrunkOrBranches.Length + 1))
				throw new ArgumentException(string.Format("Path '{0}' is not a valid project hierarchy path: valid project hierarchy path for a brach contains 'rel-xx' segment but it was too short", path), "path");

			var branchVersion = fullPathSegments[pathUntilTrunkOrBranches.Length + 1];
			// IsMatch is unanchored, so any segment that merely contains rel-2.1 or feature-7
			// passes, e.g. old-rel-1.0x.
			var isRelBranch = new Regex(@"rel-\d+\.\d+", RegexOptions.IgnoreCase).IsMatch(branchVersion);
			var isFeatureBranch = new Regex(@"feature-\d+.*", RegexOptions.IgnoreCase).IsMatch(branchVersion);

			if (!isRelBranch && !isFeatureBranch)
				throw new ArgumentException(
					string.Format(
						"Path '{0}' is not a valid project hierarchy path: valid project hierarchy path for a branch contains 'rel-xx' and valid project heirarchy for feature branch contains 'feature-xx.*' but it has '{1}'", path,
						branchVersion), "path");
			return CombineFullPathSegments(pathUntilTrunkOrBranches.Append(trunkOrBranches).Append(branchVersion));
		}

		public static string GetProjectRootFolderFullPath()
		{
			return GetProjectRootFolderFullPath(PathUtil.GetCompiledFromDirectory());
		}

		public static string GetFullPathFromProjectRoot(string relativePath)
		{
			// A rooted argument would make Path.Combine discard the project root, so only relative
			// paths are accepted.
			if (Path.IsPathRooted(relativePath))
			{
				throw new ArgumentException(string.Format("The path '{0}' is alredy a full path. This method is intended or for relative paths", relativePath));
			}
			return Path.Combine(GetProjectRootFolderFullPath(), relativePath);
		}

		private static string[] GetFullPathSegments(string path)
		{
			// Splits on both separators, so mixed slashes give the same segments. A trailing
			// separator leaves an empty last segment.
			return Path.GetFullPath(path).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
		}

		private static string CombineFullPathSegments(string[] segments)
		{
			var firstSegment = segments[0];
			// The first segment is joined with an explicit backslash because Path.Combine("C:",
			// "Projects") gives the drive-relative C:Projects.
			return string.Format("{0}\\{1}", firstSegment, Path.Combine(segments.Skip(1).ToArray()));
		}

		private static bool PathContainsTrunkOrBranches(System.Collections.Generic.IEnumerable<string> pathComponenents)
		{
			var trunkOrBranch = pathComponenents.FirstOrDefault(SegmentIsTrunkOrBranches);
			return trunkOrBranch != null;
		}

		private static bool SegmentIsTrunkOrBranches(string segment)
		{
			return SegmentIsTrunk(segment) || SegmentIsBranches(segment);
		}

		private static bool SegmentIsBranches(string segment)
		{
			var isBranches = SameSegment(segment, "branches");
			return isBranches;
		}

		private static bool SegmentIsTrunk(string segment)
		{
			return SameSegment(segment, "trunk");
		}

		private static bool FullPathStartsWithProject(string[] pathComponenents)
		{
			return pathComponenents.Length >= 2 && SameSegment(pathComponenents[1], ProjectRoot);
		}

		private static string ProjectRoot { get { return "Projects"; } }

		private static bool SameSegment(string segment1, string segment2)
		{
			return string.Compare(segment1, segment2, StringComparison.InvariantCultureIgnoreCase) == 0;
		}

		public static string GetTrunkOrBranchName()
		{
			var compiledFromDirectory = PathUtil.GetCompiledFromDirectory();
			var fullPathSegments = GetFullPathSegments(compiledFromDirectory);
			if (!FullPathStartsWithProject(fullPathSegments))
			{
				throw new InvalidOperationException(
					string.Format(
						"Path '{0}' is not a valid project hierarchy path: valid project hierarchy path should start with {1}",
						compiledFromDirectory,
						ProjectRoot));
			}

			var trunkOrBranchSegment = fullPathSegments.FirstOrDefault(SegmentIsTrunkOrBranches);
			if (trunkOrBranchSegment == null)
				throw new InvalidOperationException(
					string.Format("Path '{0}' is not a valid project hierarchy path: no trunk or branch segment found",
								  compiledFromDirectory));

			// Returns just trunk or branches, lower-cased, never the branch version.
			return trunkOrBranchSegment.ToLowerInvariant();
		}

		/// <summary>
		/// Returns the input unchanged when it is outside the project root (a sibling folder whose
		/// name only begins with the root's is outside too) or equals the root itself; null yields null.
		/// </summary>
		public static string TrimToRelativeFromProjectRoot(string absolutePath)
		{
			if (absolutePath == null)
				return null;

			var projectRoot = GetProjectRootFolderFullPath();
			// Example: with root C:\Projects\App\trunk, C:\Projects\App\trunk\src\a.cs passes
			// every check. C:\Projects\App\trunk2\x fails the last check, because its first
			// separator after the prefix comes later than the prefix's end.
			if (!absolutePath.StartsWith(projectRoot, StringComparison.InvariantCultureIgnoreCase) ||
				 absolutePath.Equals(projectRoot, StringComparison.InvariantCultureIgnoreCase) ||
				 absolutePath.IndexOfAny(new[] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar}, projectRoot.Length) != projectRoot.Length)
				return absolutePath;

			// TrimStart removes every separator right after the root, so
			// C:\Projects\App\trunk\\src gives src.
			return absolutePath.Substring(projectRoot.Length).TrimStart(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
		}
	}
}
