/*
 * Draws a tree of toggle rows depth-first, indenting each row by Margin plus Depth times Indent
 * pixels, e.g. depth 2 gives 40.
 */
using UnityEngine;

namespace HardCore.Unity.GUI
{
	public static class Tree
	{
		const int Margin = 8;
		const int Indent = 16;

		public interface IElement
		{
			string DisplayName { get; }
			bool Selected { get; set; }
			bool Active { get; }
			bool Obligated { get; }
			int Depth { get; }
			IElement[] Children { get; }
		}

		public static void Draw(IElement treeElement)
		{
			// An obligated element is drawn disabled, and because the scope also wraps the
			// recursion, its whole subtree is disabled too.
			using(new TrimEnabled(!treeElement.Obligated))
			{
				GUILayout.BeginHorizontal();
				GUILayout.Space(Margin + treeElement.Depth*Indent);			
				var selected = GUILayout.Toggle(treeElement.Active, treeElement.DisplayName);
				// The toggle shows Active, but a change is written to Selected.
				if(!treeElement.Obligated && selected != treeElement.Active)
				{
					treeElement.Selected = selected;
				}
				GUILayout.EndHorizontal();

				if (treeElement.Children != null)
				{
					var children = treeElement.Children;
					for(int i = 0; i < children.Length; i++)
					{
						var child = children[i];
						Draw(child);
					}
				}
			}
		}
	}
}
