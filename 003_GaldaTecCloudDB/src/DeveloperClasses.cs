/*
 * Serializable app settings that pick brainCloud credentials by the running app's bundle
 * identifier and convert them to BrainCloudAppInfo.
 */
using System;
using UnityEngine;
using System.Linq;

namespace GaldaTec.CloudDB
{
	//==============================================================

	[Serializable]
	public class BrainCloudUnityBundleAppInfo
    {
		public string BundleIdList;
		public string GameId;
		public string SecretKey;
		public string GameVersion;

		public System.Collections.Generic.IEnumerable<string> BundleIds
		{
			// Splits on commas or semicolons without trimming, so "a, b" yields "a" and " b".
			get{ return BundleIdList.Split (',', ';'); }
		}

		public static implicit operator BrainCloudAppInfo (BrainCloudUnityBundleAppInfo uai)
		{
			return new BrainCloudAppInfo (uai.GameId, uai.SecretKey, uai.GameVersion);
		}
	}

	[Serializable]
    public class BrainCloudUnityAppInfo
    {
		public System.Collections.Generic.List<BrainCloudUnityBundleAppInfo> BundleAppInfos;

		public BrainCloudUnityBundleAppInfo Current
		{
			get 
			{ 
				// Prefers the entry that lists the current bundle identifier, falls back to the
				// first entry with an empty list, and otherwise gives null.
				return BundleAppInfos.FirstOrDefault (uai => uai.BundleIds.Contains (Application.bundleIdentifier)) 
				    ?? BundleAppInfos.FirstOrDefault (uai => string.IsNullOrEmpty (uai.BundleIdList));
			}
		}
    }
}
