/*
 * Makes a real folder and a symbolic link to it two levels down in a temporary folder. It then
 * checks that Junction.ResolveTargets rewrites a path through the link to the real target, and
 * that FindJunctions, searching from the temporary root, reports exactly that link.
 */
using System;
using System.IO;
using HardCore;
using JunctionResolve;
using Xunit;

namespace Precinct.Tests.HardCorePaths {
	public class JunctionTests : IDisposable {
		readonly string tmp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

		public void Dispose() {
			Directory.Delete(tmp, true);
		}

		[Fact]
		public void ResolveTargetsFollowsADirectoryLinkAndFindJunctionsReportsIt() {
			string real = Directory.CreateDirectory(Path.Combine(tmp, "real")).FullName;
			string link = Path.Combine(tmp, "deep", "link");
			Directory.CreateDirectory(Path.GetDirectoryName(link));
			Directory.CreateSymbolicLink(link, real);
			Assert.Equal(Path.Combine(real, "f.txt"), Junction.ResolveTargets(Path.Combine(link, "f.txt")));
			// The link sits below the plain folder "deep", so the search has to go past the top
			// level to find it.
			Assert.Equal(new[] { new PathName.Dir(link) }, Public.Extensions.HardCore.PathName.FindJunctions(new PathName.Dir(tmp)));
		}
	}
}
