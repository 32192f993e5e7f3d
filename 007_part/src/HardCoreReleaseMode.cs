using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("HardCore/Debug/Release Mode")]
public class HardCoreReleaseMode : MonoBehaviour
{
    public List<Behaviour> DisableTheseScripts = new List<Behaviour>();

    private HardCoreBuildInfo buildInfo;

    private void Awake()
    {
        buildInfo = FindObjectOfType<HardCoreBuildInfo>();

        // Any failure to read the "Release" flag, including no HardCoreBuildInfo in the scene,
        // leaves every script enabled.
        try 
        {
            var releaseMode = buildInfo.Get<bool>("JenkinsInfo", "Release");
            if (releaseMode)
            {
                DisableScripts();
            }
        }
        catch (Exception)
        {
            // There isn't an override to look for to create a release build, so do not nuke anything.
        }
    }

    private void DisableScripts()
    {
        foreach (var script in DisableTheseScripts)
        {
            // A destroyed or unassigned entry in the list is skipped so the later entries are
            // still disabled.
            if (script == null)
            {
                continue;
            }
            script.enabled = false;
        }
    }
}
