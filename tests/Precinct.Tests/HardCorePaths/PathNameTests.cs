/*
 * Checks the PathName kinds Dir, File and Pattern. They normalise separators and "." and ".."
 * segments, keep their kind when joined with +, and give parent, name and extension. Wildcards are
 * allowed only in a Pattern's last segment. Paths match a root in four styles, and Perforce
 * escaping round-trips through Wildcards.
 */
using HardCore;
using Xunit;

namespace Precinct.Tests.HardCorePaths {
	public class PathNameTests {
		[Fact]
		public void JoinsAndNormalisesWithParentNameExtension() {
			// "a/./b/../c/" drops ".", lets "b/.." cancel out and loses the trailing slash, giving
			// "a/c".
			var dir = new PathName.Dir("a/./b/../c/");
			Assert.Equal("a/c", dir.FullName);
			// Dir + File yields a File, and the backslash in "d\e.txt" becomes a forward slash.
			PathName file = dir + new PathName.File("d\\e.txt");
			Assert.IsType<PathName.File>(file);
			Assert.Equal("a/c/d/e.txt", file.FullName);
			Assert.Equal(new PathName.Dir("a/c/d"), file.Parent);
			Assert.Equal("e.txt", file.Name);
			Assert.Equal("txt", file.Extension);
			// Extension is taken from the last segment only, so the dot in "a.b" doesn't count.
			Assert.Equal("", new PathName.Dir("a.b/c").Extension);
		}

		[Fact]
		public void WildcardsOnlyInTheLastSegmentOfAPattern() {
			PathName pattern = new PathName.Dir("a") + new PathName.Pattern("*.txt");
			Assert.IsType<PathName.Pattern>(pattern);
			Assert.Equal(new PathName.Dir("a"), pattern.Directory);
			Assert.Throws<PathName.Exception.InvalidPathName>(() => new PathName.File("a/*.txt"));
			Assert.Throws<PathName.Exception.InvalidPathName>(() => new PathName.Pattern("a*/b.txt"));
		}

		[Fact]
		public void PathMatchStyles() {
			var root = new PathName.Dir("Assets/Art");
			// RootStartsBelow leaves out the root itself, and RootStartsAt takes it in; neither
			// takes "Artwork", as matching stops at segment boundaries.
			Assert.False(root.PathMatch(root, PathMatchStyle.RootStartsBelow));
			Assert.True(root.PathMatch(root, PathMatchStyle.RootStartsAt));
			Assert.True(new PathName.File("Assets/Art/x.png").PathMatch(root, PathMatchStyle.RootStartsBelow));
			Assert.False(new PathName.Dir("Assets/Artwork").PathMatch(root, PathMatchStyle.RootStartsAt));
			// The WithMeta style also takes the root's sibling "Art.meta".
			Assert.True(new PathName.File("Assets/Art.meta").PathMatch(root, PathMatchStyle.RootStartsAtWithMeta));
			Assert.True(new PathName.Dir("x/Assets/Art/y").PathMatch(root, PathMatchStyle.AnySubstring));
		}

		[Fact]
		public void PerforceEscapingRoundTrips() {
			string name = "a%40@b#c.txt";
			string escaped = Wildcards.ConvertP4(name);
			// Traced: '%' becomes %25, '@' becomes %40 and '#' becomes %23, so the literal "%40"
			// in the name comes back unchanged and isn't restored as '@'.
			Assert.Equal("a%2540%40b%23c.txt", escaped);
			Assert.Equal(name, Wildcards.RestoreP4(escaped));
		}
	}
}
