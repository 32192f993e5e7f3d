/*
 * Checks HardCoreBuildInfo's reading of a key=value text resource. Each DataFile names a file
 * under Engine.ResourcesPath, and its declared attributes are read by type through Get once the
 * GameObject activates. The static ParseBuildInfoFile and Read treat an empty value or an
 * unparsable number as absent.
 */
using System.IO;
using UnityEngine;
using UnityEngineHost;
using Xunit;

namespace Precinct.Tests.Unity {
	public class BuildInfoTests {
		public BuildInfoTests() { Engine.Reset(); }

		[Fact]
		public void ReadsTypedValuesFromAKeyValueResource() {
			var folder = Directory.CreateTempSubdirectory().FullName;
			// Keys and values are trimmed, so " BuildNum = 42 " yields 42; blank lines are skipped
			// and both line endings work; only the first '=' splits, so Project is "a=b";
			// BuildNumber is a separate key from BuildNum.
			File.WriteAllText(Path.Combine(folder, "JenkinsInfo.txt"), "BuildNumber=7\r\n  BuildNum = 42 \r\n\r\nRelease=true\nProject=a=b\n");
			var saved = Engine.ResourcesPath;
			Engine.ResourcesPath = folder;
			try {
				var go = new GameObject("Build Info");
				// The object stays inactive while its DataFiles are filled, so the read at
				// SetActive(true) sees them.
				go.SetActive(false);
				var info = go.AddComponent<HardCoreBuildInfo>();
				var file = new HardCoreBuildInfo.DataFile { Filename = "JenkinsInfo" };
				file.Attributes.Add(new HardCoreBuildInfo.Attribute { Type = HardCoreBuildInfo.AttributeType.Int, Name = "BuildNum" });
				file.Attributes.Add(new HardCoreBuildInfo.Attribute { Type = HardCoreBuildInfo.AttributeType.Bool, Name = "Release" });
				file.Attributes.Add(new HardCoreBuildInfo.Attribute { Type = HardCoreBuildInfo.AttributeType.String, Name = "Project" });
				file.Attributes.Add(new HardCoreBuildInfo.Attribute { Type = HardCoreBuildInfo.AttributeType.Float, Name = "Missing" });
				info.DataFiles.Add(file);
				go.SetActive(true);

				Assert.Equal(42, info.Get<int>("JenkinsInfo", "BuildNum"));
				Assert.True(info.Get<bool>("JenkinsInfo", "Release"));
				Assert.Equal("a=b", info.Get<string>("JenkinsInfo", "Project"));
				// Missing has no line in the file, so Get throws; asking for BuildNum, declared
				// Int, as a string throws a cast error.
				Assert.Throws<System.NullReferenceException>(() => info.Get<float>("JenkinsInfo", "Missing"));
				Assert.Throws<System.InvalidCastException>(() => info.Get<string>("JenkinsInfo", "BuildNum"));
			} finally {
				// The resources path is restored and the temp folder deleted even when an
				// assertion fails.
				Engine.ResourcesPath = saved;
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void AnEmptyValueOrUnparsableNumberCountsAsAbsent() {
			var lines = HardCoreBuildInfo.ParseBuildInfoFile("Project=\nBuildNum=x\n");
			Assert.False(HardCoreBuildInfo.Read(lines, "Project", out string project));
			Assert.False(HardCoreBuildInfo.Read(lines, "BuildNum", out int number));
		}
	}
}
