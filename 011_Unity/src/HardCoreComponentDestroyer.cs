/*
 * A hidden helper component ties the lifetime of a set of target components to one client
 * component. Create reuses or adds a destroyer on the client's GameObject and merges targets into
 * it. Every Update, in the editor as well as in play, it checks whether the client is gone; once
 * it is, it destroys each remaining target and then the destroyer itself.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using HardCore.Unity;

using Object = UnityEngine.Object;

[AddComponentMenu("")]
[ExecuteInEditMode]
public class HardCoreComponentDestroyer : MonoBehaviour
{
    public static HardCoreComponentDestroyer Create(
        Component client,
        params Component[] targets)
    {
        HardCoreComponentDestroyer destroyer = null;
        if (client != null)
        {
            // Matches on client as well as type, so one GameObject can hold a separate destroyer
            // per client component.
            var destroyers
                = client.GetComponents<HardCoreComponentDestroyer>()
                    .Where((hccd) => hccd.client == client)
                    .ToArray();

            if (destroyers.Length > 0)
            {
                HardCore.Debug.Assert(
                    destroyers.Length <= 1,
                    () =>
                    {
                        return String.Format(
                            "Found too many ({0}) HardCoreComponentDestroyer components for client '{1}'!",
                            destroyers.Length,
                            client.name);
                    }
                );

                // If the assert reports two or more destroyers, the first one is still used.
                destroyer = destroyers[0];
            }
            else
            {
                destroyer = client.gameObject.AddComponent<HardCoreComponentDestroyer>();
                destroyer.client = client;
            }

            destroyer.AddTargets(targets);
        }

        return destroyer;
    }

    public void AddTargets(IEnumerable<Component> targets)
    {
        foreach (var target in targets)
        {
            if (!this.targets.Contains(target))
            {
                this.targets.Add(target);
            }
        }
    }

    private void Awake()
    {
        hideFlags = HideFlags.HideInInspector;
    }

    private void Update()
    {
        // Unity's overloaded equality treats a destroyed client as null, which is what triggers
        // the teardown.
        if (client == null)
        {
            PerformDestruction();
        }
    }

    private void PerformDestruction()
    {
        foreach (var target in this.targets)
        {
            if (target != null)
            {
                ObjectUtil.DestroyWhenPossible(target);
            }
        }

        ObjectUtil.DestroyWhenPossible(this);
    }

    [SerializeField][HideInInspector] Component client;
    [SerializeField][HideInInspector] List<Component> targets = new List<Component>();
}
